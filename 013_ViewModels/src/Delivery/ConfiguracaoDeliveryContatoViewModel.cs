/*
 * Holds only a contact name, with no logic.
 */
namespace ViewModels.Delivery
{
    public class ConfiguracaoDeliveryContatoViewModel
    {
        public string Nome { get; set; }
    }
}
