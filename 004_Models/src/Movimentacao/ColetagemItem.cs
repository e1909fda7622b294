/*
 * Entity Framework entity for Movimentacao.ColetagemItem: the figures for one Item under one
 * Coletagem, with Custo, Entrada, Adicional, Devolucao, Realizado, Valor and two totals as stored
 * decimals.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ColetagemItem")]
    public class ColetagemItem
    {
        #region Propriedades

        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int ColetagemID { get; set; }
        public long ItemID { get; set; }
        public decimal Custo { get; set; }
        public decimal Entrada { get; set; }
        public decimal Adicional { get; set; }
        public decimal Devolucao { get; set; }
        /// <summary>
        /// Realizado, ValorTotal and CustoTotal are plain columns; nothing in this class derives
        /// them from the other amounts.
        /// </summary>
        public decimal Realizado { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorTotal { get; set; }
        public decimal CustoTotal { get; set; }

        public virtual Item Item { get; set; }

        #endregion
    }
}
