/*
 * Maps one row of the Movimentacao.ItemAmbienteImpressao table through Entity Framework data
 * annotations. Each row ties an item to an establishment, a sector, an environment and a printer,
 * with a Modalidade byte and a number of copies. The scalar ID columns hold the stored keys, and
 * the virtual properties expose the related entities. The Guid and Nome strings have no column and
 * exist only in memory.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemAmbienteImpressao")]
    public class ItemAmbienteImpressao
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int64 EstabelecimentoID { get; set; }
        public Int64 SetorID { get; set; }
        public Int64 ItemID { get; set; }
        public Int32 ImpressoraID { get; set; }
        public Int32 AmbienteID { get; set; }
        public Byte Modalidade { get; set; }

        public virtual dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Models.Estoque.Setor Setor { get; set; }
        public virtual Aeb.Ambiente Ambiente { get; set; }
        public virtual Configuracao.Impressora Impressora { get; set; }
        public virtual Item Item { get; set; }

        /// <summary>
        /// These NotMapped strings are never loaded from or saved to the table, so they stay null
        /// unless other code fills them.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        [NotMapped]
        [Display(Description = "Impressões - Estabelecimento")]
        public string EstabelecimentoNome { get; set; }

        [NotMapped]
        public string AmbienteGuid { get; set; }
        [NotMapped]
        [Display(Description = "Impressões - Ambiente")]
        public string AmbienteNome { get; set; }

        [NotMapped]
        public string SetorGuid { get; set; }
        [NotMapped]
        [Display(Description = "Impressões - Setor")]
        public string SetorNome { get; set; }

        [NotMapped]
        public string ImpressoraGuid { get; set; }
        [NotMapped]
        [Display(Description = "Impressões - Impressora")]
        public string ImpressoraNome { get; set; }

        /// <summary>
        /// QtdeVias has no NotMapped, so unlike the Nome strings around it, it is a stored column.
        /// </summary>
        [Display(Description = "Impressões - Qtde. Vias")]
        public Byte QtdeVias { get; set; }
    }
}
