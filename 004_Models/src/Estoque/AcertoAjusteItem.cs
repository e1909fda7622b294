/*
 * Entity for table Estoque.AcertoAjusteItem: one product line of an AcertoAjuste, found through
 * AcertoAjusteID, holding quantities, cost, subtotal, a measure and a factor. Each line may own
 * grade and lot rows, and the constructor creates both collections empty so they are never null on
 * a new instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Models.Estoque
{
    [System.ComponentModel.DataAnnotations.Schema.Table("Estoque.AcertoAjusteItem")]
    public class AcertoAjusteItem
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long AcertoAjusteID { get; set; }

        [Display(Description = "Produto")]
        public long ItemID { get; set; }
        public Decimal Quantidade { get; set; }
        public Decimal QuantidadeAtual { get; set; }
        public Decimal Custo { get; set; }
        /// <summary>
        /// Stored as given; nothing in this class derives SubTotal from Quantidade and Custo.
        /// </summary>
        public Decimal SubTotal { get; set; }
        public decimal Fator { get; set; }
        public int MedidaID { get; set; }

        public string Observacao { get; set; }

        public virtual AcertoAjuste AcertoAjuste { get; set; }

        public virtual Models.Movimentacao.Item Item { get; set; }

        public virtual ICollection<AcertoAjusteItemGrade> AcertoAjusteItemGrade { get; set; }

        public virtual ICollection<AcertoAjusteItemLote> AcertoAjusteItemLote { get; set; }

        public AcertoAjusteItem()
        {
            AcertoAjusteItemGrade = new HashSet<AcertoAjusteItemGrade>();
            AcertoAjusteItemLote = new HashSet<AcertoAjusteItemLote>();
        }
    }
}
