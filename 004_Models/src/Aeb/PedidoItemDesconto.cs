/*
 * Maps a row of Aeb.PedidoItemDesconto: a discount amount and a quantity for an item within an
 * order.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Aeb
{
    /// <summary>
    /// A discount given on an item of an order.
    /// </summary>
    [Table("Aeb.PedidoItemDesconto")]
    public class PedidoItemDesconto
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long ItemID { get; set; }
        public string Observacao { get; set; }
        /// <summary>
        /// Only the keys ItemID and PedidoID are held, and there are no navigation properties, so
        /// nothing related loads with the row.
        /// </summary>
        public long PedidoID { get; set; }
        public decimal Qde { get; set; }
        public decimal Valor { get; set; }

        /// <summary>
        /// Not stored, and nothing in this class computes it, so it reads zero until code sets it.
        /// </summary>
        [NotMapped]
        public decimal ValorTotal { get; set; }
    }
}
