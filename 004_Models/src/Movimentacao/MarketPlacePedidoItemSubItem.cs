/*
 * Holds one complement under a marketplace order line. The non-nullable MarketPlacePedidoItemID
 * makes the line required, and MarketPlacePedidoItem.MarketPlacePedidoItemSubItem is the
 * collection on the other side.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// A sub-item (complement) of a marketplace order line.
    /// </summary>
    [Table("Movimentacao.MarketPlacePedidoItemSubItem")]
    public class MarketPlacePedidoItemSubItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long MarketPlacePedidoItemID { get; set; }

        public virtual MarketPlacePedidoItem MarketPlacePedidoItem { get; set; }
    }
}
