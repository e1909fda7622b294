/*
 * Entity Framework link row of Evento.EventoPedidoOrigem pairing one Evento with one Pedido
 * through EventoID and PedidoID, each with a virtual navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Aeb;

namespace Models.Evento
{
    [Table("Evento.EventoPedidoOrigem")]
    public class EventoPedidoOrigem  
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public long EventoID { get; set; }
        public long PedidoID { get; set; }
        public virtual Pedido Pedido { get; set; }
        public virtual Evento Evento { get; set; }

        /// <summary>
        /// Codigo and Total are plain strings kept only in memory; NotMapped keeps them out of the
        /// table.
        /// </summary>
        [NotMapped]
        public string Codigo { get; set; }

        [NotMapped]
        public string Total { get; set; }

    }
}
