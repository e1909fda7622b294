/*
 * Body posted to create a pre-transaction: title, amount as an int, payment settings and
 * establishment id. The remaining fields are serialized as well, carrying their defaults when left
 * unset.
 */
using Integration.Pagamentos.Stone.Models.Domains;

namespace Integration.Pagamentos.Stone.Models.Payloads
{
    public class PreTransaction
    {
        public Payment payment { get; set; }
        public string information_title { get; set; }
        public int amount { get; set; }
        public string pre_transaction_id { get; set; }
        public string establishment_id { get; set; }
        public bool processed { get; set; }
        public bool is_active { get; set; }
        public int pre_transaction_token { get; set; }
        public object pos_reference_id { get; set; }
        public string created_at { get; set; }
    }
}
