/*
 * Authentication reply carrying a token string beside the usual success, error and msg fields.
 */
namespace Integration.Pagamentos.Stone.Models.Responses
{
    public class StoneTokenResponse
    {
        public bool success { get; set; }
        public object error { get; set; }
        public string msg { get; set; }
        public string token { get; set; }
    }
}
