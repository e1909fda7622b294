/*
 * Carries a debt renegotiation screen: totals as strings, the accounts being renegotiated, and the
 * new accounts that replace them. Every value, including amounts and due dates, is text, so
 * callers must format them before assigning.
 */
using System.Collections.Generic;

namespace ViewModels.Financeiro
{
    public class NegociacaoViewModel
    {
        /// <summary>
        /// Both lists start empty, so rows can be added without a null check.
        /// </summary>
        public NegociacaoViewModel()
        {
            ContasNegociadas = new List<NegociacaoContasNegociadasViewModel>();
            NovasContas = new List<NegociacaoNovasContasViewModel>();
        }

        public string TotalContas { get; set; }

        public string TotalDesconto { get; set; }

        public string TotalAcrescimo { get; set; }

        public string TotalDevedor { get; set; }

        public List<NegociacaoContasNegociadasViewModel> ContasNegociadas { get; set; }

        public List<NegociacaoNovasContasViewModel> NovasContas { get; set; }
    }

    public class NegociacaoContasNegociadasViewModel
    {
        public string Vencimento { get; set; }

        public string Total { get; set; }

        public string APagar { get; set; }

        public string Recebido { get; set; }

        public string Situacao { get; set; }
    }

    public class NegociacaoNovasContasViewModel
    {
        public string Vencimento { get; set; }

        public string Valor { get; set; }

        public string Situacao { get; set; }

        public string Recebido { get; set; }

        public string ChequeID { get; set; }
    }
}
