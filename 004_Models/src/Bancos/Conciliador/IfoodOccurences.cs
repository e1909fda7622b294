/*
 * Entity for the IfoodOccurences table. Each row holds one entry with its amount, reason and
 * description, and the order it refers to. It carries both its own PeriodId and a
 * ReferencePeriodId, and is linked to a reconciliation record through
 * EstabelecimentoConciliacaoID.
 */
namespace Models.Bancos.Conciliador
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class IfoodOccurences
    {
        [Key]
        public long ID { get; set; }
        public long EstabelecimentoConciliacaoID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime ExpectedPaymentDate { get; set; }
        public DateTime TransactionDate { get; set; }
        /// <summary>
        /// Non-nullable here, unlike TransactionDateTime in IfoodIncomeTaxes and
        /// IfoodMaintenanceFees, so every row must carry a value.
        /// </summary>
        public DateTime TransactionDateTime { get; set; }
        public DateTime OrderDate { get; set; }
        public string MerchantName { get; set; }
        public string DocumentNumber { get; set; }
        public string PeriodId { get; set; }
        public string TransactionId { get; set; }
        public string Type { get; set; }
        public string Reason { get; set; }
        public string Description { get; set; }
        public string OrderId { get; set; }
        /// <summary>
        /// A separate column from PeriodId; nothing in this class ties the two together.
        /// </summary>
        public string ReferencePeriodId { get; set; }
        public decimal Amount { get; set; }
        public string PaymentPlan { get; set; }
    }
}
