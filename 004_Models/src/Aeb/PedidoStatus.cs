using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Aeb
{
    /// <summary>
    /// A status of table and ticket orders; only the context lists it.
    /// </summary>
    [Table("Aeb.PedidoStatus")]
    public class PedidoStatus
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

    }
}
