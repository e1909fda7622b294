/*
 * List of sales; the constructor starts transactions empty, so it stays non-null unless the JSON
 * explicitly sets it to null.
 */
using Integration.Pagamentos.Stone.Models.Domains;
using System.Collections.Generic;

namespace Integration.Pagamentos.Stone.Models.List
{
    public class StoneTransactionListResponse
    {
        public StoneTransactionListResponse()
        {
            transactions = new List<Transaction>();
        }

        public bool success { get; set; }
        public object error { get; set; }
        public object msg { get; set; }

        public List<Transaction> transactions { get; set; }
    }
}
