/*
 * Reply to an establishment registration, with error and msg as strings and the created
 * establishment.
 */
using Integration.Pagamentos.Stone.Models.Domains;

namespace Integration.Pagamentos.Stone.Models.Responses
{
    public class StoneRegisterResponse
    {
        public bool success { get; set; }
        public string error { get; set; }
        public string msg { get; set; }
        public Establishment establishment { get; set; }
    }
}
