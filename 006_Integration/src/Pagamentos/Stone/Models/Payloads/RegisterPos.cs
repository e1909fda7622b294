/*
 * Data to link a POS: cashier and PDV numbers, a display label, and the terminal's reference id
 * and serial.
 */
namespace Integration.Pagamentos.Stone.Models.Payloads
{
    public class RegisterPos
    {
        public string cashier_number { get; set; }
        public string pdv_number { get; set; }
        public string pos_link_label { get; set; }
        public string pos_reference_id_to_link { get; set; }
        public string pos_serial_number_to_link { get; set; }
    }
}
