/*
 * A neighbourhood's delivery fee and time, plus the fee as display text.
 */
namespace ViewModels.Delivery
{
    public class ConfiguracaoDeliveryBairroViewModel
    {
        public string Nome { get; set; }
        public decimal TaxaEntrega { get; set; }
        public string TempoEntrega { get; set; }

        /// <summary>
        /// "N" adds group separators and the culture's default decimal digits.
        /// </summary>
        public string TaxaEntregaFormatado => this.TaxaEntrega.ToString("N");
    }
}
