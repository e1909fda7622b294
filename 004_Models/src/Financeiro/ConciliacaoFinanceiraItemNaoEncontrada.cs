/*
 * Maps a Financeiro.ConciliacaoFinanceiraItemNaoEncontrada row: a pair of required keys linking a
 * ContaPagamento to a ConciliacaoFinanceira, plus the usual ID, GUID and timestamps. It stores no
 * amounts or dates of its own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ConciliacaoFinanceiraItemNaoEncontrada")]
    public class ConciliacaoFinanceiraItemNaoEncontrada
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long ConciliacaoFinanceiraID { get; set; }
        /// <summary>
        /// Non-nullable, so every row names exactly one ContaPagamento.
        /// </summary>
        public long ContaPagamentoID { get; set; }

        public virtual ConciliacaoFinanceira ConciliacaoFinanceira { get; set; }
        public virtual ContaPagamento ContaPagamento { get; set; }
    }
}
