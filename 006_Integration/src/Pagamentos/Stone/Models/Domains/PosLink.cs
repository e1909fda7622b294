/*
 * Link between a POS terminal and the platform: reference id, serial numbers and whether it is
 * linked.
 */
namespace Integration.Pagamentos.Stone.Models.Domains
{
    public class PosLink
    {
        public string pos_reference_id { get; set; }
        public string pos_serial_number_to_link { get; set; }
        public string pos_serial_number { get; set; }
        public bool is_linked { get; set; }
    }
}
