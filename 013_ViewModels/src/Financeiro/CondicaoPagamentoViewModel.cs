/*
 * Declares an empty internal class and a public installment row with its number, due date and
 * amount, plus culture-based display strings for the date and amount.
 */
using System;

namespace ViewModels.Financeiro
{
    class CondicaoPagamentoViewModel
    {

    }

    public class CondicaoPagamentoParcelasViewModel
    {
        public byte Parcela { get; set; }

        public DateTime Vencimento { get; set; }
        
        public decimal Valor { get; set; }

        public string VencimentoFormatado => Vencimento.ToShortDateString();

        public string ValorFormatado => Valor.ToString("N");
    }
}
