/*
 * Establishment record from the payment API: identity, legal and business names, and a document
 * with a flag saying whether it is a CNPJ. It also carries activation flags, its card rate list
 * and its address.
 */
using System.Collections.Generic;

namespace Integration.Pagamentos.Stone.Models.Domains
{
    public class Establishment
    {
        public string id { get; set; }
        public bool is_establishment_to_production { get; set; }
        public string legal_name { get; set; }
        public string business_name { get; set; }
        public bool is_cnpj { get; set; }
        public string document { get; set; }
        public string stone_code { get; set; }
        public bool establishment_is_active { get; set; }
        public bool mamba_released { get; set; }
        public List<CardsRate> cards_rate { get; set; }
        public Address address { get; set; }
    }
}
