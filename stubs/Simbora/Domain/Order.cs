// Stand-in for Simbora.Domain, the Simbora courier partner's order classes (not served by any
// registry): only the classes and fields the program fills. Lower-case names as in the partner's JSON.
using System.Collections.Generic;

namespace Simbora.Domain
{
    public class orders_new
    {
        public List<order> orders { get; set; } = new List<order>();
    }

    public class order
    {
        public string external_id { get; set; }
        public string iD_erp_cliente { get; set; }
        public string iD_integrador { get; set; }
        public order_origin origin { get; set; }
        public order_destination destination { get; set; }
        public order_payFormat payFormat { get; set; }
        public decimal total { get; set; }
        public string observation { get; set; }
        public string client_name { get; set; }
        public string client_phone { get; set; }
        public List<item> items { get; set; } = new List<item>();
    }

    public class order_origin
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
    }

    public class order_destination
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string reference { get; set; }
        public string number { get; set; }
        public string street { get; set; }
        public string complement { get; set; }
        public string cep { get; set; }
    }

    public class order_payFormat
    {
        public string method { get; set; }
        public decimal change { get; set; }
    }

    public class item
    {
        public string id { get; set; }
        public string uniqueId { get; set; }
        public int index { get; set; }
        public string name { get; set; }
        public string externalCode { get; set; }
        public decimal unitPrice { get; set; }
        public decimal quantity { get; set; }
        public decimal price { get; set; }
        public decimal totalPrice { get; set; }
    }
}
