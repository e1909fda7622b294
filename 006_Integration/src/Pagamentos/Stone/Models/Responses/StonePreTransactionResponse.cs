/*
 * Reply shared by the create, delete and single pre-transaction calls, carrying the id, token and
 * status.
 */
using Integration.Pagamentos.Stone.Models.Domains;

namespace Integration.Pagamentos.Stone.Models.Responses
{
    public class StonePreTransactionResponse
    {
        public bool success { get; set; }
        public object error { get; set; }
        public object msg { get; set; }
        public PreTransactionResult pre_transaction { get; set; }
    }
}
