/*
 * Maps a GTIN barcode of an item to the Movimentacao.ItemGTIN table, with its type, a conversion
 * Fator, an optional unit and a Principal flag. Two nullable grid links, one for the row and one
 * for the column, both point at GradeItem. Their unmapped Guid strings sit beside them for
 * in-memory use.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Fiscal;
using Enumerador.Seguranca;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemGTIN")]
    public class ItemGTIN
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        [Required(ErrorMessage = "Campo código do GTIN obrigatório")]
        [Display(Description = "GTIN - Código")]
        public string Codigo { get; set; }
        /// <summary>
        /// Tipo stores the Gtin enum value as a byte, and the SkipTracking attribute receives
        /// typeof(Gtin) along with the enumerator kind.
        /// </summary>
        [Required(ErrorMessage = "Campo tipo do GTIN obrigatório")]
        [Display(Description = "GTIN - Tipo")]
        [SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(Gtin))]
        public byte Tipo { get; set; }//Enumerador.Fiscal.Gtin
        [NotMapped]
        [Display(Description = "GTIN - Medida")]
        public string MedidaNome { get; set; }
        [Display(Description = "GTIN - Fator")]
        public decimal Fator { get; set; }
        public Int64 ItemID { get; set; }
        [Display(Description = "GTIN - Principal")]
        [SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool Principal { get; set; }
        /// <summary>
        /// Both grid IDs are nullable, so a GTIN can exist with no row or column, and the matching
        /// GradeItem property is then null.
        /// </summary>
        public Int32? GradeItemLinhaID { get; set; }
        public Int32? GradeItemColunaID { get; set; }
        public Int32? MedidaID { get; set; }

        public virtual Item Item { get; set; }
        public virtual Medida Medida { get; set; }

        public virtual GradeItem GradeItemLinha { get; set; }
        public virtual GradeItem GradeItemColuna { get; set; }

        [NotMapped]
        public string GradeItemLinhaGuid { get; set; }
        [NotMapped]
        public string GradeItemColunaGuid { get; set; }
    }
}
