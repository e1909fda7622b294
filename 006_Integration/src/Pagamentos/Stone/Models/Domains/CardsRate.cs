/*
 * Card fee rates per brand for one rate type, each rate kept as a string as received, with its
 * creation time.
 */
namespace Integration.Pagamentos.Stone.Models.Domains
{
    public class CardsRate
    {
        public string type { get; set; }
        public int type_id { get; set; }
        public string id { get; set; }
        public string visa { get; set; }
        public string master { get; set; }
        public string elo { get; set; }
        public string hiper { get; set; }
        public string amex { get; set; }
        public string created_at { get; set; }
    }
}
