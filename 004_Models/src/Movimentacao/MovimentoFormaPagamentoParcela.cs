/*
 * Entity Framework maps this class to the Movimentacao.MovimentoFormaPagamentoParcela table. Each
 * row is one instalment tied to its payment by MovimentoFormaPagamentoID. The virtual
 * MovimentoFormaPagamento property leads back to that payment.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// One instalment of a movement's payment.
    /// </summary>
    [Table("Movimentacao.MovimentoFormaPagamentoParcela")]
    public class MovimentoFormaPagamentoParcela
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        /// <summary>
        /// Sequencia is a byte, so instalment numbers can only run from 0 to 255.
        /// </summary>
        public byte Sequencia { get; set; }
        public decimal Valor { get; set; }
        public DateTime Vencimento { get; set; }
        public long MovimentoFormaPagamentoID { get; set; }

        public virtual MovimentoFormaPagamento MovimentoFormaPagamento { get; set; }
    }
}
