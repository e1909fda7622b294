// Stand-in for Logaroo.Domain, the Logaroo delivery partner's classes (not served by any registry):
// only the classes and fields the program fills or reads. Lower-case names as in the partner's JSON.
using System.Collections.Generic;

namespace Logaroo.Domain
{
    public class order
    {
        public string reference_id { get; set; }
        public string merchant_id { get; set; }
        public string origin { get; set; }
        public int sale_channel { get; set; }
        public string type { get; set; }
        public string status { get; set; }
        public string birth { get; set; }
        public string delivery_forecast { get; set; }
        public decimal sub_total { get; set; }
        public decimal total_price { get; set; }
        public string payment_code { get; set; }
        public string observation { get; set; }
        public string customer_name { get; set; }
        public string customer_id_number { get; set; }
        public string customer_phone { get; set; }
        public string customer_email { get; set; }
        public string street { get; set; }
        public string number { get; set; }
        public string complement { get; set; }
        public string neighborhood { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zipcode { get; set; }
        public double lat { get; set; }
        public double lng { get; set; }
        public List<orderitem> items { get; set; } = new List<orderitem>();
    }

    public class orderitem
    {
        public int seq { get; set; }
        public string cod { get; set; }
        public string name { get; set; }
        public int quantity { get; set; }
    }

    /// <summary>
    /// Answer of the login: the session token and the stores the account may use.
    /// </summary>
    public class login
    {
        public login_data data { get; set; }
    }

    public class login_data
    {
        public string token { get; set; }
        public List<store> stores { get; set; } = new List<store>();
    }

    public class store
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
