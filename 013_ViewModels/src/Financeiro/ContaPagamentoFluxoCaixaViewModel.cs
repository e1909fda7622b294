/*
 * Three cash-flow records: a due-date row with total and payment, a dated row with an optional
 * running total, and a holder for that running total alone. Situacao and Acumulado are nullable,
 * so they stay null when unset instead of reading 0.
 */
using System;

namespace ViewModels.Financeiro
{
    public class ContaPagamentoFluxoCaixaViewModel
    {
        public DateTime Vencimento { get; set; }

        public decimal Total { get; set; }

        public decimal Pagamento { get; set; }

        public byte? Situacao { get; set; }
    }

    public class ContaPagamentoFluxoCaixa2ViewModel
    {
        public DateTime Data { get; set; }

        public decimal Pagamento { get; set; }

        public byte? Situacao { get; set; }

        public decimal? Acumulado { get; set; }
    }

    public class FluxoCaixaAcumuladoViewModel
    {
        public decimal? Acumulado { get; set; }
    }
}
