/*
 * Maps the stock of one item in one establishment and sector to the Movimentacao.ItemEstoque
 * table. It holds two quantity columns, Qtde and Qtde1, plus minimum and maximum stock levels that
 * are null when not set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemEstoque")]
    public class ItemEstoque
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int64 EstabelecimentoID { get; set; }
        public Int64 SetorID { get; set; }
        public Int64 ItemID { get; set; }
        public Decimal Qtde { get; set; }
        public Decimal Qtde1 { get; set; }
        public Decimal? EstoqueMinimo { get; set; }
        public Decimal? EstoqueMaximo { get; set; }

        public virtual dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Models.Estoque.Setor Setor { get; set; }
        public virtual Item Item { get; set; }

        /// <summary>
        /// These Guid strings are unmapped and held only in memory.
        /// </summary>
        [NotMapped]
        public string SetorGuid { get; set; }
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
    }
}
