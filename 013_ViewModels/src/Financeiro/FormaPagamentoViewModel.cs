/*
 * Holds one payment form's totals: type, name, value, rate and rate amount, amounts to receive and
 * to pay, and the payment condition's name and count.
 */
namespace ViewModels.Financeiro
{
    public class FormaPagamentoViewModel
    {
        public int ID { get; set; }
        public byte Tipo { get; set; }
        public string Nome { get; set; }
        public decimal Valor { get; set; }
        public decimal Taxa { get; set; }
        public decimal TaxaValor { get; set; }
        public decimal Receber { get; set; }
        public decimal Pagar { get; set; }
        public string CondicaoPagamentoNome { get; set; }
        public int CondicaoPagamentoQuantidade { get; set; }

        /// <summary>
        /// Only Valor has formatted text; the other amounts are shown as raw numbers.
        /// </summary>
        public string ValorFormatado { get { return Valor.ToString("N"); } }
    }
}
