/*
 * Carries a request to pay several accounts at once: title, payment form, financial account,
 * amount to pay, date text, whether to use each due date, and the chosen accounts. Each item
 * carries its own amounts, and Total adds up the item balances.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ViewModels.Financeiro
{
    public class PagarVariasContasViewModel
    {
        /// <summary>
        /// Itens starts empty, which keeps Total at zero instead of failing on a null list.
        /// </summary>
        public PagarVariasContasViewModel()
        {
            Itens = new List<PagarVariasContasItemViewModel>();
        }

        [Required(ErrorMessage = "Informe o campo :name")]
        public string Titulo { get; set; }
        public int FormaPagamentoId { get; set; }
        public int ContaFinanceiraId { get; set; }
        public decimal Pagar { get; set; }
        public string Data { get; set; }
        /// <summary>
        /// When true, each account's own due date is meant to stand in for the single Data text.
        /// </summary>
        public bool UtilizarDataDoVencimento { get; set; }
        public List<PagarVariasContasItemViewModel> Itens { get; set; }

        /// <summary>
        /// Sum of each item's stored Saldo, e.g. balances 40 and 60.5 give 100.5; replacing Itens
        /// with null makes Sum throw.
        /// </summary>
        public decimal Total { get { return Itens.Sum(s => s.Saldo); } }
        public string TotalFormatado { get { return Total.ToString("N"); } }
    }
    
    /// <summary>
    /// One account in the batch payment, with its dates, person, amounts and culture-formatted
    /// display text.
    /// </summary>
    public class PagarVariasContasItemViewModel
    {
        public long ContaId { get; set; }

        public System.DateTime Emissao { get; set; }

        public System.DateTime Vencimento { get; set; }

        public string PessoaNome { get; set; }

        public decimal Valor { get; set; }

        public decimal Acrescimo { get; set; }

        public decimal Desconto { get; set; }

        public decimal Total { get; set; }

        /// <summary>
        /// Valor Pago
        /// </summary>
        public decimal Pago { get; set; }

        /// <summary>
        /// Stored, not worked out from Valor, Acrescimo, Desconto and Pago, so whoever fills the
        /// item must keep it in line with them.
        /// </summary>
        public decimal Saldo { get; set; }
        
        public string EmissaoFormatado { get { return Emissao.ToShortDateString(); } }

        public string VencimentoFormatado { get { return Vencimento.ToShortDateString(); } }

        public string ValorFormatado { get { return Valor.ToString("N"); } }

        public string DescontoFormatado { get { return Desconto.ToString("N"); } }

        public string AcrescimoFormatado { get { return Acrescimo.ToString("N"); } }

        public string TotalFormatado { get { return Total.ToString("N"); } }

        public string PagoFormatado { get { return Pago.ToString("N"); } }

        public string SaldoFormatado { get { return Saldo.ToString("N"); } }
    }
}
