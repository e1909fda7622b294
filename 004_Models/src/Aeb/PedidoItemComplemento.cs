/*
 * Maps a row of Aeb.PedidoItemComplemento: a complement on an order line with its quantity, total
 * and note. It is linked by key to an item, a unit of measure and the order line, and the virtual
 * navigations load these through Entity Framework's naming convention.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Movimentacao;

namespace Models.Aeb
{
    /// <summary>
    /// A complement chosen for an order line.
    /// </summary>
    [Table("Aeb.PedidoItemComplemento")]
    public class PedidoItemComplemento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long ItemID { get; set; }
        public int MedidaID { get; set; }
        public string Observacao { get; set; }
        public decimal Qde { get; set; }
        public decimal Total { get; set; }
        public long PedidoItemID { get; set; }

        public virtual Item Item { get; set; }
        public virtual Medida Medida { get; set; }
        public virtual PedidoItem PedidoItem { get; set; }

        /// <summary>
        /// ItemGUID, MedidaGUID and MedidaSigla are NotMapped, so Entity Framework never reads or
        /// writes them; they stay null unless code sets them.
        /// </summary>
        [NotMapped]
        public string ItemGUID { get; set; }
        [NotMapped]
        public string MedidaGUID { get; set; }
        [NotMapped]
        public string MedidaSigla { get; set; }
    }
}
