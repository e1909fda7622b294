/*
 * Balance summary for one account: starting and previous balances, income, expenses, their
 * reversals, transfers and the final balance. Each amount has a display string prefixed with "R$
 * ". Saldo is stored as given, and nothing here derives it from the other amounts.
 */
namespace ViewModels.Financeiro
{
    public class ConferenciaViewModel
    {
        public int ID { get; set; }

        public string Nome { get; set; } 

        public decimal SaldoInicial { get; set; } 

        public decimal SaldoAnterior { get; set; } 

        public decimal Receita { get; set; }
        
        public decimal Despesa { get; set; }

        public decimal EstornoReceita { get; set; }

        public decimal EstornoDespesa { get; set; }

        public decimal TransferenciaContaReceita { get; set; }

        public decimal TransferenciaContaDespesa { get; set; }

        public decimal Saldo { get; set; }

        public string SaldoInicialFormatado => "R$ " + SaldoInicial.ToString("N");
        
        public string SaldoAnteriorFormatado => "R$ " + SaldoAnterior.ToString("N");

        public string ReceitaFormatado => "R$ " + Receita.ToString("N");

        public string DespesaFormatado => "R$ " + Despesa.ToString("N");

        public string EstornoReceitaFormatado => "R$ " + EstornoReceita.ToString("N");

        public string EstornoDespesaFormatado => "R$ " + EstornoDespesa.ToString("N");

        /// <summary>
        /// Adds both reversals before formatting. For example, EstornoReceita 10.00 and
        /// EstornoDespesa 5.50 give "R$ 15.50" under a culture with dot decimals and two places.
        /// </summary>
        public string EstornoFormatado => "R$ " + (EstornoReceita + EstornoDespesa).ToString("N");

        public string TransferenciaContaReceitaFormatado => "R$ " + TransferenciaContaReceita.ToString("N");

        public string TransferenciaContaDespesaFormatado => "R$ " + TransferenciaContaDespesa.ToString("N");

        public string SaldoFormatado => "R$ " + Saldo.ToString("N");
    }
}
