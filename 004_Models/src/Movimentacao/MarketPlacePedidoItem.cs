/*
 * Holds one line of a marketplace order, tied to its MarketPlacePedido by the required
 * MarketPlacePedidoID, and owns a set of sub-items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// One line of a marketplace order.
    /// </summary>
    [Table("Movimentacao.MarketPlacePedidoItem")]
    public class MarketPlacePedidoItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long MarketPlacePedidoID { get; set; }

        public virtual MarketPlacePedido MarketPlacePedido { get; set; }

        public virtual ICollection<MarketPlacePedidoItemSubItem> MarketPlacePedidoItemSubItem { get; set; }

        /// <summary>
        /// Starting with an empty HashSet lets code add sub-items to a new line without a null
        /// check. This class has no Equals override, so the set only drops the same instance when
        /// it is added twice.
        /// </summary>
        public MarketPlacePedidoItem()
        {
            MarketPlacePedidoItemSubItem = new HashSet<MarketPlacePedidoItemSubItem>();
        }
    }
}
