/*
 * Shape of the error JSON the receipt service returns on failure.
 */
namespace Integration.Message
{
    public class CupomVerdeErroViewModel
    {
        public string code { get; set; }
        public string name { get; set; }
        public string message { get; set; }
    }
}
