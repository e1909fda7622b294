/*
 * Holds one invoice item's ICMS figures as plain settable properties with no calculation between
 * them.
 */
namespace ViewModels.Movimentacao
{
    /// <summary>
    /// The ICMS of one item read from an electronic invoice: origin, situation code, bases, rates and values, own and by substitution.
    /// </summary>
    public class IcmsViewModel
    {
        /// <summary>
        /// Every amount below is a non-nullable decimal, so an amount missing from the invoice and
        /// a real zero both read as 0.
        /// </summary>
        public decimal BaseCalculo { get; set; }

        public decimal BaseCalculoST { get; set; }

        public decimal BaseCalculoSTRetido { get; set; }

        public string CST { get; set; }

        public decimal FCPBase { get; set; }

        public decimal FCPPercentual { get; set; }

        public decimal FCPSTBase { get; set; }

        public decimal FCPSTPercentual { get; set; }

        public decimal FCPSTValor { get; set; }

        public decimal FCPValor { get; set; }

        public decimal MvaSTPercentual { get; set; }

        /// <summary>
        /// Origem is a numeric code while CST is kept as text, so a CST with leading zeros keeps
        /// them.
        /// </summary>
        public byte Origem { get; set; }

        public decimal Percentual { get; set; }

        public decimal PercentualST { get; set; }

        public decimal ReducaoBaseCalculoPercentual { get; set; }

        public decimal ReducaoBaseCalculoSTPercentual { get; set; }

        public decimal Valor { get; set; }

        public decimal ValorDesoneracao { get; set; }

        public decimal ValorDiferente { get; set; }

        public decimal ValorOperacao { get; set; }

        public decimal ValorST { get; set; }

        public decimal ValorSTRetido { get; set; }
    }
}
