/*
 * Holds one boolean, success, as a plain settable property with no logic.
 */
namespace ViewModels.Integration
{
    public class BWSDeslogarWhatsappViewModel
    {
        public bool success { get; set; }
    }
}
