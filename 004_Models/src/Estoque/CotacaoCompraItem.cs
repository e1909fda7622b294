/*
 * Maps one row of table Estoque.CotacaoCompraItem: one Item in a CotacaoCompra with its quantity,
 * current and ideal cost, factor and unit, plus a CotacaoCompraItemFornecedor collection holding
 * per-Pessoa prices. The four NotMapped fields have the same types as Quantidade, Preco, PrazoDias
 * and ValidadePreco on CotacaoCompraItemFornecedor but are never stored here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Movimentacao;

namespace Models.Estoque
{
    [Table("Estoque.CotacaoCompraItem")]
    public class CotacaoCompraItem {

        /// <summary>
        /// The collection starts empty, so price rows can be added to a new item at once.
        /// </summary>
        public CotacaoCompraItem() {
            this.CotacaoCompraItemFornecedor = new HashSet<CotacaoCompraItemFornecedor>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        [SkipTracking(false)]
        public long CotacaoCompraID { get; set; }

        [Display(Description = "Produto")]
        public long ItemID { get; set; }

        /// <summary>
        /// Stored as given; CustoAtual and CustoIdeal are not multiplied by Quantidade or Fator
        /// anywhere in this class.
        /// </summary>
        public decimal Quantidade { get; set; }
        public decimal CustoAtual { get; set; }
        public decimal CustoIdeal { get; set; }
        public decimal Fator { get; set; }

        public int MedidaID { get; set; }

        public string Observacao { get; set; }

        public virtual CotacaoCompra CotacaoCompra { get; set; }

        public virtual Item Item { get; set; }

        public virtual Medida Medida { get; set; }

        public virtual ICollection<CotacaoCompraItemFornecedor> CotacaoCompraItemFornecedor { get; set; }

        [NotMapped]
        public decimal QuantidadeFornecedor { get; set; }

        [NotMapped]
        public decimal PrecoFornecedor { get; set; }

        /// <summary>
        /// A byte, so it only holds 0 to 255.
        /// </summary>
        [NotMapped]
        public byte PrazoDias { get; set; }

        /// <summary>
        /// Nullable, so no date is kept until one is set.
        /// </summary>
        [NotMapped]
        public DateTime? Validade { get; set; }
    }
}
