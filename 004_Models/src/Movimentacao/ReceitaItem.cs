/*
 * Maps one line of a Receita: the Item used and its decimal Qtde, held both as foreign-key IDs and
 * as navigation properties to Receita and Item.
 */
namespace Models.Movimentacao
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("Movimentacao.ReceitaItem")]
    public class ReceitaItem
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long ReceitaID { get; set; }
        public long ItemID { get; set; }
        public decimal Qtde { get; set; }
    
        public virtual Receita Receita { get; set; }
        public virtual Item Item { get; set; }
    }
}
