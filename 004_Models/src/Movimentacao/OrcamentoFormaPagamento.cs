/*
 * Maps one payment line of a quote to Movimentacao.OrcamentoFormaPagamento. It gives the payment
 * form, an optional payment condition and the amount, with Sequencial ordering lines under the
 * same OrcamentoID. The GUID strings and the PDV payment object are kept in memory only.
 */
using Models.Financeiro;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.OrcamentoFormaPagamento")]
    public class OrcamentoFormaPagamento
    {
        public OrcamentoFormaPagamento()
        {
        }
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long OrcamentoID { get; set; }
        public short Sequencial { get; set; }
        public int FormaPagamentoID { get; set; }
        /// <summary>
        /// Nullable, so a line may have no payment condition and CondicaoPagamento then stays null.
        /// </summary>
        public Nullable<int> CondicaoPagamentoID { get; set; }
        public decimal Valor { get; set; }

        public virtual Orcamento Orcamento { get; set; }
        public virtual FormaPagamento FormaPagamento { get; set; }
        public virtual CondicaoPagamento CondicaoPagamento { get; set; }
        [NotMapped]
        public string FormaPagamentoGUID { get; set; }
        [NotMapped]
        public string CondicaoPagamentoGUID { get; set; }
        /// <summary>
        /// A second FormaPagamento reference, separate from the mapped navigation above and never
        /// saved.
        /// </summary>
        [NotMapped]
        public FormaPagamento FormaPagamentoPDV { get; set; }
    }
}
