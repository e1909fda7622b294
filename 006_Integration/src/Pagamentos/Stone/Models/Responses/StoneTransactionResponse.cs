/*
 * Reply to a single-transaction lookup: success, the error and msg strings, and the transaction
 * found.
 */
using Integration.Pagamentos.Stone.Models.Domains;

namespace Integration.Pagamentos.Stone.Models.Responses
{
    public class StoneTransactionResponse
    {
        public bool success { get; set; }
        public string error { get; set; }
        public string msg { get; set; }
        public Transaction transaction { get; set; }
    }
}
