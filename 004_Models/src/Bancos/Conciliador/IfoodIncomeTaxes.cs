/*
 * Entity mapped to the IfoodIncomeTaxes table. Each row holds one entry with its amount, its
 * transaction and expected payment dates, and its period and transaction identifiers, and is
 * linked to a reconciliation record through EstabelecimentoConciliacaoID.
 */
namespace Models.Bancos.Conciliador
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class IfoodIncomeTaxes
    {
        [Key]
        public long ID { get; set; }
        public long EstabelecimentoConciliacaoID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime ExpectedPaymentDate { get; set; }
        public DateTime TransactionDate { get; set; }
        /// <summary>
        /// Nullable, unlike TransactionDate, so a row can lack this value and readers must handle
        /// null.
        /// </summary>
        public DateTime? TransactionDateTime { get; set; }
        public string MerchantName { get; set; }
        public string PaymentPlan { get; set; }
        public string PeriodId { get; set; }
        public string TransactionId { get; set; }
        public string Type { get; set; }
        public decimal Amount { get; set; }
    }
}
