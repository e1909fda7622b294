/*
 * Holds the rows behind the detailed cash-flow model. FluxoCaixaDetalhadoScript is a flat row of
 * type, due date, plan code and name, payment status, and planned and actual values.
 * FluxoCaixaModeloDetalhadoViewModel is one account-plan amount placed by month, week and day,
 * with its dates and a labelled nature. FluxoCaixaDetalhadoContaFinanceiraViewModel adds up one
 * financial account's movements into a final balance.
 */
using Enumerador.Financeiro;
using System;

namespace ViewModels.Financeiro
{
    /// <summary>
    /// ValorPrevisto and ValorReal sit side by side so planned and actual amounts can be set
    /// against each other for the same row.
    /// </summary>
    public class FluxoCaixaDetalhadoScript
    {
        public byte Tipo { get; set; }

        public DateTime Vencimento { get; set; }

        public string Codigo { get; set; }

        public string PlanoContaNome { get; set; }

        public byte SituacaoPagamento { get; set; }

        public decimal ValorPrevisto { get; set; }

        public decimal ValorReal { get; set; }
    }

    public class FluxoCaixaModeloDetalhadoViewModel
    {
        public byte Natureza { get; set; }

        public long PlanoContaID { get; set; }
        public string PlanoContaNome { get; set; }
        public decimal Total { get; set; }
        public int Mes { get; set; }
        public int Semana { get; set; }
        public int Dia { get; set; }
        public DateTime Emissao { get; set; }
        public DateTime Vencimento { get; set; }
        public DateTime? Pagamento { get; set; }
        public string CentroResultadoNome { get; set; }

        /// <summary>
        /// Joins the numeric nature with its enum description, so Natureza 1 gives "1 - " followed
        /// by the description for 1.
        /// </summary>
        public string NaturezaNome
        {
            get
            {
                return Natureza.ToString() + " - " + Enumerador.GenericEnum<PlanoContaNatureza>.GetDescription(Natureza);
            }
        }

        public string EmissaoFormatada { get { return Emissao.ToShortDateString(); } }

        public string VencimentoFormatada { get { return Vencimento.ToShortDateString(); } }

        /// <summary>
        /// The null-conditional gives null, not empty text, when there is no payment date.
        /// </summary>
        public string PagamentoFormatada { get { return Pagamento?.ToShortDateString(); } }
    }


    /// <summary>
    /// Receipts, payments, reversals on each side and transfers in and out are kept apart, and
    /// Saldo below joins them into one balance.
    /// </summary>
    public class FluxoCaixaDetalhadoContaFinanceiraViewModel
    {
        public string Nome { get; set; }
        public decimal SaldoInicial { get; set; }
        public decimal ContasPagar { get; set; }
        public decimal ContasReceber { get; set; }
        public decimal EstornoPagar { get; set; }
        public decimal EstornoReceber { get; set; }
        public decimal TransferenciaTransferida { get; set; }
        public decimal TransferenciaRecebida { get; set; }

        /// <summary>
        /// SaldoInicial plus receipts, reversed payments and the transfer balance, minus payments
        /// and reversed receipts; e.g. 1000 + 500 - 300 + 20 - 50 + 180 gives 1350.
        /// </summary>
        public decimal Saldo { get { return SaldoInicial + ContasReceber - ContasPagar + EstornoPagar - EstornoReceber + SaldoTransferencia; } }
        /// <summary>
        /// Money received minus money sent, e.g. 200 received and 20 sent gives 180, which Saldo
        /// adds.
        /// </summary>
        public decimal SaldoTransferencia { get { return TransferenciaRecebida - TransferenciaTransferida; } }

        public string SaldoInicialFormatado { get { return SaldoInicial.ToString("N"); } }
        public string SaldoTransferenciaFormatado { get { return SaldoTransferencia.ToString("N"); } }
        public string ContasPagarFormatado { get { return ContasPagar.ToString("N"); } }
        public string ContasReceberFormatado { get { return ContasReceber.ToString("N"); } }
        public string EstornoPagarFormatado { get { return EstornoPagar.ToString("N"); } }
        public string EstornoReceberFormatado { get { return EstornoReceber.ToString("N"); } }
        public string TransferenciaTransferidaFormatado { get { return TransferenciaTransferida.ToString("N"); } }
        public string TransferenciaRecebidaFormatado { get { return TransferenciaRecebida.ToString("N"); } }
        public string SaldoFormatado { get { return Saldo.ToString("N"); } }
    }
}
