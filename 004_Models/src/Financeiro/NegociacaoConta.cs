/*
 * Maps one bill taken into a negotiation, with its Total, Acrescimo, Recebido and APagar amounts
 * recorded for that negotiation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.NegociacaoConta")]
    public class NegociacaoConta
    {
        [Key]
        public long ID { get; set; }
        public decimal APagar { get; set; }
        public decimal Acrescimo { get; set; }
        public long ContaID { get; set; }
        public long NegociacaoID { get; set; }
        public decimal Recebido { get; set; }
        public decimal Total { get; set; }

        /// <summary>
        /// Both keys are required, so each row names one Conta and one Negociacao.
        /// </summary>
        [ForeignKey("ContaID")]
        public virtual Conta Conta { get; set; }
        [ForeignKey("NegociacaoID")]
        public virtual Negociacao Negociacao { get; set; }
    }
}
