/*
 * Postal address of an establishment; every field is object, so any JSON value type deserializes
 * into it.
 */
namespace Integration.Pagamentos.Stone.Models.Domains
{
    public class Address
    {
        public object street_name { get; set; }
        public object number { get; set; }
        public object complement { get; set; }
        public object neighborhood { get; set; }
        public object zip_code { get; set; }
        public object city { get; set; }
        public object state { get; set; }
    }
}
