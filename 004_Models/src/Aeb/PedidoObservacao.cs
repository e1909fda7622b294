/*
 * Maps a row of Aeb.PedidoObservacao linking an order line to an Observacao entry; it has no text
 * of its own, only the two keys and their navigations.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Aeb
{
    /// <summary>
    /// A note attached to an order line.
    /// </summary>
    [Table("Aeb.PedidoObservacao")]
    public class PedidoObservacao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long PedidoItemID { get; set; }
        public int ObservacaoID { get; set; }

        public virtual PedidoItem PedidoItem { get; set; }
        public virtual Observacao Observacao { get; set; }
    }
}
