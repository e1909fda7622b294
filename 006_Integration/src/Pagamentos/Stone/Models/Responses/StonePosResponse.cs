/*
 * Reply to activating or deactivating a POS link, carrying the resulting link record.
 */
using Integration.Pagamentos.Stone.Models.Domains;

namespace Integration.Pagamentos.Stone.Models.Responses
{
    public class StonePosResponse
    {
        public object error { get; set; }
        public bool success { get; set; }
        public string msg { get; set; }
        public PosLink pos_link { get; set; }
    }
}
