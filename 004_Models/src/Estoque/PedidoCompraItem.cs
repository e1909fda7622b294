/*
 * Maps one row of table Estoque.PedidoCompraItem: one Item in a PedidoCompra with its quantity,
 * unit price, total price, factor, unit ID and an optional link to a SolicitacaoCompra.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Movimentacao;

namespace Models.Estoque
{
    [Table("Estoque.PedidoCompraItem")]
    public class PedidoCompraItem
    {
        public PedidoCompraItem()
        {
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        [SkipTracking(false)]
        public long PedidoCompraID { get; set; }

        [Display(Description = "Produto")]
        public long ItemID { get; set; }

        public decimal Quantidade { get; set; }
        public decimal Preco { get; set; }
        /// <summary>
        /// Stored, not computed here from Quantidade and Preco, so the two can differ if either is
        /// changed alone.
        /// </summary>
        public decimal PrecoTotal { get; set; }
        public decimal Fator { get; set; }
        public int MedidaID { get; set; }
        /// <summary>
        /// Nullable, so SolicitacaoCompra is null when the item has no such link.
        /// </summary>
        public long? SolicitacaoCompraID { get; set; }
        public string Observacao { get; set; }

        public virtual PedidoCompra PedidoCompra { get; set; }
        public virtual Item Item { get; set; }
        public virtual SolicitacaoCompra SolicitacaoCompra { get; set; }

    }
}
