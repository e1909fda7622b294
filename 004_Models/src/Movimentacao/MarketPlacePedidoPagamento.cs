/*
 * Holds one payment of a marketplace order. MarketPlacePedidoID is non-nullable, so each payment
 * needs an order, and MarketPlacePedido.MarketPlacePedidoPagamento is the matching collection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// A payment of a marketplace order.
    /// </summary>
    [Table("Movimentacao.MarketPlacePedidoPagamento")]
    public class MarketPlacePedidoPagamento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long MarketPlacePedidoID { get; set; }

        public virtual MarketPlacePedido MarketPlacePedido { get; set; }
    }
}
