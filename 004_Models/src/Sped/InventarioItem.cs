using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Sped
{
    [Table("Sped.InventarioItem")]
    public class InventarioItem
    {
        [Key]
        public int ID { get; set; }
        public string ContaAnalitica { get; set; }
        public string Descricao { get; set; }
        public decimal ICMSBaseCalculo { get; set; }
        public string ICMSCST { get; set; }
        public decimal ICMSValor { get; set; }
        public byte IndicadorPosse { get; set; }
        public int InventarioID { get; set; }
        public long ItemID { get; set; }
        public long? PessoaID { get; set; }
        public decimal Qtde { get; set; }
        public decimal QtdeSistema { get; set; }
        public string Unidade { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorIR { get; set; }
        public decimal ValorTotal { get; set; }

        [ForeignKey("InventarioID")]
        public virtual Inventario Inventario { get; set; }
        [ForeignKey("ItemID")]
        public virtual Models.Movimentacao.Item Item { get; set; }
    }
}
