/*
 * Payment kind and installment settings for a pre-transaction; installment may be null.
 */
namespace Integration.Pagamentos.Stone.Models.Domains
{
    public class Payment
    {
        public int type { get; set; }
        public int? installment { get; set; }
        public int installment_type { get; set; }
    }
}
