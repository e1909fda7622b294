/*
 * Maps a Financeiro.ConciliacaoFinanceiraItemJaConciliadas row that records, under a
 * ConciliacaoFinanceira, a ContaPagamento with its Emissao and Vencimento dates, Valor, NSU and
 * CodigoAutorizacao. It has no computed members, and both of its links are required long keys.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ConciliacaoFinanceiraItemJaConciliadas")]
    public class ConciliacaoFinanceiraItemJaConciliadas
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long ConciliacaoFinanceiraID { get; set; }
        public long ContaPagamentoID { get; set; }

        /// <summary>
        /// Both dates are non-nullable DateTime; if they are never set they hold DateTime.MinValue.
        /// </summary>
        public DateTime Emissao { get; set; }
        public DateTime Vencimento { get; set; }

        public decimal Valor { get; set; }
        public string NSU { get; set; }
        public string CodigoAutorizacao { get; set; }




        public virtual ConciliacaoFinanceira ConciliacaoFinanceira { get; set; }
        public virtual ContaPagamento ContaPagamento { get; set; }
    }
}
