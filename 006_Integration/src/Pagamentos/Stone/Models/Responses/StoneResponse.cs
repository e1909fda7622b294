/*
 * Minimal reply holding only the success flag, error and message.
 */
namespace Integration.Pagamentos.Stone.Models.Responses
{
    public class StoneResponse
    {
        public bool success { get; set; }
        public object error { get; set; }
        public string msg { get; set; }
    }
}
