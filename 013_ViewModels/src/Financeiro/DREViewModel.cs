/*
 * Holds one DRE line: nature, code, name, planned and paid values, and whether the account is
 * analytic, with display text for the name and both values.
 */
namespace ViewModels.Financeiro
{
    public class DREViewModel
    {
        public long ID { get; set; }
        public byte Natureza { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorPago { get; set; }
        public bool Analitica { get; set; }

        /// <summary>
        /// Code and name are joined with two spaces.
        /// </summary>
        public string NomeFormatado { get { return Codigo + "  " + Nome; } }
        public string ValorFormatado { get { return Valor.ToString("N"); } }
        public string ValorPagoFormatado { get { return ValorPago.ToString("N"); } }
    }
}
