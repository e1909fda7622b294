/*
 * One installment of a sale: its number, its gross and net amounts as strings, and the expected
 * settlement date.
 */
namespace Integration.Pagamentos.Stone.Models.Domains
{
    public class InstallmentsDetail
    {
        public int actual_installment { get; set; }
        public string gross_amount { get; set; }
        public string net_amount { get; set; }
        public string prevision_liquidation_date { get; set; }
    }
}
