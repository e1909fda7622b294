/*
 * Entity Framework entity mapped to Aeb.PedidoHistorico, recording one typed event of an order and
 * the person tied to it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Aeb
{
    /// <summary>
    /// A history entry of an order (e.g. blocked, unblocked).
    /// </summary>
    [Table("Aeb.PedidoHistorico")]
    public class PedidoHistorico
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        /// <summary>
        /// Not nullable, so every entry names a person.
        /// </summary>
        public long PessoaID { get; set; }
        /// <summary>
        /// A byte code of the event's kind; this class does not name its values.
        /// </summary>
        public byte Tipo { get; set; }
        public long PedidoID { get; set; }

        public virtual Pedido Pedido { get; set; }
    }
}
