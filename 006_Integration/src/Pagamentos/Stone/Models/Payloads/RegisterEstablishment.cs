/*
 * Registration data for a new establishment, including whether it targets production and its
 * partner and store codes.
 */
namespace Integration.Pagamentos.Stone.Models.Payloads
{
    public class RegisterEstablishment
    {
        public bool is_establishment_to_production { get; set; }
        public string legal_name { get; set; }
        public string business_name { get; set; }
        public string document_number { get; set; }
        public string stone_code { get; set; }
        public string partner_stone_id { get; set; }
    }
}
