/*
 * Id, token and status returned after creating, deleting or querying a pre-transaction.
 */
using Newtonsoft.Json;

namespace Integration.Pagamentos.Stone.Models.Domains
{
    public class PreTransactionResult
    {
        public string pre_transaction_token { get; set; }
        public string pre_transaction_id { get; set; }
        public string status { get; set; }
    }
}
