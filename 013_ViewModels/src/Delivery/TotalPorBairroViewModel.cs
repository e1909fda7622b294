/*
 * A neighbourhood name with its total and the total as "N"-formatted text.
 */
namespace ViewModels.Delivery
{
    public class TotalPorBairroViewModel
    {
        public string Nome { get; set; }
        public decimal Total { get; set; }

        public string TotalFormatado => this.Total.ToString("N");
    }
}
