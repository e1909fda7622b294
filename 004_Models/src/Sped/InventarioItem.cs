/*
 * Entity Framework maps this class to one counted item of an inventory. It records the item's
 * unit, quantity, value, ICMS base and amount, and possession indicator. It links to its inventory
 * by InventarioID only, with no navigation back. PessoaID is optional and has no navigation
 * either.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Movimentacao;

namespace Models.Sped
{
    /// <summary>
    /// One item of a SPED inventory with its quantity, value and ICMS.
    /// </summary>
    [Table("Sped.InventarioItem")]
    public class InventarioItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public string ContaAnalitica { get; set; }
        public string Descricao { get; set; }
        public decimal ICMSBaseCalculo { get; set; }
        public string ICMSCST { get; set; }
        public decimal ICMSValor { get; set; }
        public byte IndicadorPosse { get; set; }
        public int InventarioID { get; set; }
        public long ItemID { get; set; }
        public long? PessoaID { get; set; }
        /// <summary>
        /// Qtde and QtdeSistema are stored side by side, so a counted quantity and the system's
        /// quantity can differ in the same row.
        /// </summary>
        public decimal Qtde { get; set; }
        public decimal QtdeSistema { get; set; }
        public string Unidade { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorIR { get; set; }
        public decimal ValorTotal { get; set; }

        public virtual Item Item { get; set; }
    }
}
