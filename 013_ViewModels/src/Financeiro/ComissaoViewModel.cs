/*
 * Holds one commission line: a name, three stored amounts and a percentage. Each value also has a
 * read-only text form that is computed on every read.
 */
namespace ViewModels.Financeiro
{
    public class ComissaoViewModel
    {
        public string Nome { get; set; }

        public decimal Valor { get; set; }

        public decimal SubTotal { get; set; }

        public decimal Total { get; set; }

        public decimal Percentual { get; set; }

        public string ValorFormatado
        {
            // Formats with the current culture's "N" pattern, so the separators and the number of
            // decimals follow the thread culture.
            get { return Valor.ToString("N"); }
        }

        public string SubTotalFormatado
        {
            get { return SubTotal.ToString("N"); }
        }

        public string TotalFormatado
        {
            get { return Total.ToString("N"); }
        }

        public string PercentualFormatado
        {
            get { return Percentual.ToString("N"); }
        }
    }
}
