// Stand-in for AtivMob.Domain, the AtivMob delivery partner's order classes (not served by any
// registry): only the classes and fields the program fills. Lower-case names as in the partner's JSON.
using System.Collections.Generic;

namespace AtivMob.Domain
{
    /// <summary>
    /// Classes with lower-case names that mirror a delivery order's JSON. An order holds packages,
    /// and each package holds a deadline, an invoice, shipping, a destination and volumes of
    /// products. Every list property starts empty, while every nested object property stays null
    /// until it is set.
    /// </summary>
    public class order
    {
        public string id { get; set; }
        public sale sale { get; set; }
        public List<packages> packages { get; set; } = new List<packages>();
    }

    public class sale
    {
        public place place { get; set; }
    }

    public class place
    {
        public string description { get; set; }
    }

    public class packages
    {
        public string id { get; set; }
        public deadline deadline { get; set; }
        public invoice invoice { get; set; }
        public shipping shipping { get; set; }
        public destination destination { get; set; }
        public List<volumes> volumes { get; set; } = new List<volumes>();
    }

    public class deadline
    {
        public string date { get; set; }
    }

    public class invoice
    {
        public string issueDate { get; set; }
    }

    public class shipping
    {
        public decimal cost { get; set; }
    }

    public class destination
    {
        public deliveryPlace deliveryPlace { get; set; }
        public List<phones> phones { get; set; } = new List<phones>();
        public address address { get; set; }
    }

    public class deliveryPlace
    {
        public customer customer { get; set; }
    }

    public class customer
    {
        public string name { get; set; }
    }

    public class phones
    {
        public long number { get; set; }
        public string type { get; set; }
    }

    public class address
    {
        public string country { get; set; }
        public string district { get; set; }
        public string number { get; set; }
        public string state { get; set; }
        public string street { get; set; }
        public string complement { get; set; }
        public string zipcode { get; set; }
        public string city { get; set; }
    }

    public class volumes
    {
        public List<products> products { get; set; } = new List<products>();
    }

    public class products
    {
        public string description { get; set; }
        public decimal price { get; set; }
    }
}
