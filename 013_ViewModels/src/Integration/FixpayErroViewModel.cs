/*
 * Holds a single error string as a plain settable property with no logic.
 */
namespace ViewModels.Integration
{
    public class FixpayErroViewModel
    {
        public string error { get; set; }
    }
}
