/*
 * A completed sale as returned by the transactions endpoint, tied back to its pre-transaction
 * through pre_transaction_id. Amounts, dates and card data arrive as strings, and the status
 * arrives as an int code. installments_detail breaks the sale into one row per installment.
 */
using System.Collections.Generic;

namespace Integration.Pagamentos.Stone.Models.Domains
{
    public class Transaction
    {
        public string siclos_transaction_id { get; set; }
        public string stone_transaction_id { get; set; }
        public string pre_transaction_id { get; set; }
        public string created_at { get; set; }
        public int transaction_status { get; set; }
        public string transaction_amount { get; set; }
        public string transaction_net_amount { get; set; }
        public int installments_number { get; set; }
        public string card_brand { get; set; }
        public string card_holder_name { get; set; }
        public string card_number { get; set; }
        public string transaction_authorization_code { get; set; }
        public string payment_type { get; set; }
        public bool conciliation { get; set; }

        public List<InstallmentsDetail> installments_detail { get; set; }
    }
}
