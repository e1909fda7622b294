/*
 * Maps one link between a RegraDesconto and an Item, kept both as foreign-key IDs and as
 * navigation properties.
 */
namespace Models.Movimentacao
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("Movimentacao.RegraDescontoItem")]
    public class RegraDescontoItem
    {
        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int RegraDescontoID { get; set; }
        public long ItemID { get; set; }
    
        public virtual RegraDesconto RegraDesconto { get; set; }
        public virtual Item Item { get; set; }

        /// <summary>
        /// Unstored; the GUID texts are not tied to the two ID fields in this class.
        /// </summary>
        [NotMapped]
        public string RegraDescontoGuid { get; set; }

        [NotMapped]
        public string ItemGuid { get; set; }
    }
}
