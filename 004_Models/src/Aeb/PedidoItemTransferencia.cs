/*
 * Maps a row of Aeb.PedidoItemTransferencia: a quantity of an order line moved between orders,
 * with a byte Tipo code and the user. The other order is held both as the key
 * PedidoOrigemDestinoID and as text in ComandaMesaOrigemDestino.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Seguranca;

namespace Models.Aeb
{
    /// <summary>
    /// The transfer of a quantity of an order line to or from another order.
    /// </summary>
    [Table("Aeb.PedidoItemTransferencia")]
    public class PedidoItemTransferencia
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public string ComandaMesaOrigemDestino { get; set; }
        public long PedidoItemID { get; set; }
        public long PedidoOrigemDestinoID { get; set; }
        public decimal Qde { get; set; }
        public byte Tipo { get; set; }
        public string UsuarioID { get; set; }

        public virtual PedidoItem PedidoItem { get; set; }
        /// <summary>
        /// The attribute binds this navigation to PedidoOrigemDestinoID by name, without relying on
        /// how Entity Framework would match it on its own.
        /// </summary>
        [ForeignKey("PedidoOrigemDestinoID")]
        public virtual Pedido PedidoOrigemDestino { get; set; }
        public virtual Usuario Usuario { get; set; }
    }
}
