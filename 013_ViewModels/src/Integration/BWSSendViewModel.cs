/*
 * Holds one string, sent, as a plain settable property with no logic or validation.
 */
namespace ViewModels.Integration
{
    public class BWSSendViewModel
    {
        public string sent { get; set; }
    }
}
