/*
 * Maps a Financeiro.ConciliacaoBancariaTransacaoReferencia row that attaches a Valor to a
 * ConciliacaoBancariaTransacao. The row may also point at a Conta, a ContaPagamento, a
 * TransferenciaConta or a Pagamento. ValorFormatado renders Valor with the "N" format on each
 * read.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ConciliacaoBancariaTransacaoReferencia")]
    public class ConciliacaoBancariaTransacaoReferencia
    {
        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        /// <summary>
        /// Status is a raw byte with no enum named here.
        /// </summary>
        public byte Status { get; set; }

        public int ConciliacaoBancariaTransacaoID { get; set; }

        public decimal Valor { get; set; }
        /// <summary>
        /// All four links and Tipo are nullable, so a row may reference any mix of them. Only
        /// ConciliacaoBancariaTransacaoID is required.
        /// </summary>
        public long? ContaID { get; set; }
        public long? ContaPagamentoID { get; set; }
        public long? TransferenciaContaID { get; set; }
        public long? PagamentoID { get; set; }
        public byte? Tipo { get; set; }


        public virtual Conta Conta { get; set; }
        public virtual ContaPagamento ContaPagamento { get; set; }
        public virtual TransferenciaConta TransferenciaConta { get; set; }
        public virtual Pagamento Pagamento { get; set; }
        public virtual ConciliacaoBancariaTransacao ConciliacaoBancariaTransacao { get; set; }

        public String ValorFormatado
        {
            get
            {
                // With "N", 1500m shows as 1,500.00 under en-US; other cultures change the
                // separators.
                return this.Valor.ToString("N");
            }
        }
    }
}
