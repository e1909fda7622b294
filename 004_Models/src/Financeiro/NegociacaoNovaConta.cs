/*
 * Maps one new instalment set out by a negotiation, with its payment method, value and due date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.NegociacaoNovaConta")]
    public class NegociacaoNovaConta
    {
        [Key]
        public long ID { get; set; }
        public long? ChequeID { get; set; }
        /// <summary>
        /// Nullable, so the instalment can exist before a Conta is linked; ChequeID has no
        /// navigation and is kept only as a number.
        /// </summary>
        public long? ContaID { get; set; }
        public int FormaPagamentoID { get; set; }
        public string NSU { get; set; }
        public long NegociacaoID { get; set; }
        public decimal Valor { get; set; }
        public DateTime Vencimento { get; set; }

        [ForeignKey("ContaID")]
        public virtual Conta Conta { get; set; }
        [ForeignKey("NegociacaoID")]
        public virtual Negociacao Negociacao { get; set; }
    }
}
