/*
 * Maps one link between a RegraPromocao and an Item, both by long keys, with navigation properties
 * to each.
 */
namespace Models.Movimentacao
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Movimentacao.RegraPromocaoItem")]
    public class RegraPromocaoItem
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long RegraPromocaoID { get; set; }
        public long ItemID { get; set; }

        public virtual Item Item { get; set; }
        public virtual RegraPromocao RegraPromocao { get; set; }

        /// <summary>
        /// Unstored; setting it leaves ItemID unchanged.
        /// </summary>
        [NotMapped]
        public string ItemGuid { get; set; }
    }
}
