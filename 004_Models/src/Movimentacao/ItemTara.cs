/*
 * Links a tare to an item. ItemID has no navigation here, so the item side is reached only through
 * Item.ItemTara, while the int TaraID loads Tara. TaraGuid is an unmapped text copy.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// A tare that applies to an item on the scale.
    /// </summary>
    [Table("Movimentacao.ItemTara")]
    public class ItemTara
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long ItemID { get; set; }
        public int TaraID { get; set; }

        public virtual Tara Tara { get; set; }

        [NotMapped]
        public string TaraGuid { get; set; }
    }
}
