/*
 * Maps one row linking a Promocao to an Item, with a decimal Qtde and two decimal prices,
 * PrecoAtual and PrecoPromocao. Each side is held both as a foreign-key ID and as a navigation
 * property.
 */
namespace Models.Movimentacao
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("Movimentacao.PromocaoItem")]
    public class PromocaoItem
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long PromocaoID { get; set; }
        public long ItemID { get; set; }
        public decimal Qtde { get; set; }
        public decimal PrecoAtual { get; set; }
        public decimal PrecoPromocao { get; set; }
    
        public virtual Promocao Promocao { get; set; }
        public virtual Item Item { get; set; }
    
        /// <summary>
        /// Not stored, and nothing in this class fills it from Item or ItemID.
        /// </summary>
        [NotMapped]
        public string ItemGuid { get; set; }
    }
}
