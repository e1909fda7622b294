/*
 * Counts of approved and canceled transactions, with the canceled and receivable gross amounts
 * kept as strings.
 */
namespace Integration.Pagamentos.Stone.Models.Domains
{
    public class Resume
    {
        public int transactions_approved { get; set; }
        public int transactions_canceled { get; set; }
        public string total_gross_amount_canceled { get; set; }
        public string total_gross_amount_to_receive { get; set; }
    }
}
