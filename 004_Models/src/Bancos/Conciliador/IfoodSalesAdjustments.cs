/*
 * Entity for the IfoodSalesAdjustments table, one adjustment to an order per row. It records the
 * order and billed order ids, the cancellation code and description, and the adjustment amount. A
 * flat set of BilledOrderUpdate decimals covers GMV, bag, delivery fee, benefits, commissions,
 * acquirer, anticipation and small order fees, rates, and debit and credit totals. Rows belong to
 * a period through PeriodId and to a reconciliation record through EstabelecimentoConciliacaoID.
 */
namespace Models.Bancos.Conciliador
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class IfoodSalesAdjustments
    {
        [Key]
        public long ID { get; set; }
        public long EstabelecimentoConciliacaoID { get; set; }
        public DateTime Inclusao { get; set; }
        public string OrderId { get; set; }
        public string BilledOrderId { get; set; }
        public string PeriodId { get; set; }
        /// <summary>
        /// OrderDate, OrderDateUpdate and OrderDateTimeUpdate are three separate non-nullable
        /// columns.
        /// </summary>
        public DateTime OrderDate { get; set; }
        public DateTime OrderDateUpdate { get; set; }
        public DateTime OrderDateTimeUpdate { get; set; }
        public DateTime ExpectedPaymentDate { get; set; }
        public string DocumentNumber { get; set; }
        public string DisplayId { get; set; }
        public string CancellationCode { get; set; }
        public string CancellationCodeDescription { get; set; }
        /// <summary>
        /// Stored on its own; nothing in this class derives it from the BilledOrderUpdate values.
        /// </summary>
        public decimal AdjustmentAmount { get; set; }
        public decimal BilledOrderUpdateGmv { get; set; }
        public decimal BilledOrderUpdateTotalBag { get; set; }
        public decimal BilledOrderUpdateDeliveryFee { get; set; }
        public decimal BilledOrderUpdateBenefitIfood { get; set; }
        public decimal BilledOrderUpdateBenefitMerchant { get; set; }
        public decimal BilledOrderUpdateCommission { get; set; }
        public decimal BilledOrderUpdateAcquirerFee { get; set; }
        public decimal BilledOrderUpdateDeliveryCommission { get; set; }
        /// <summary>
        /// Rates are stored as decimals beside the amounts; the class does not compute one from the
        /// other.
        /// </summary>
        public decimal BilledOrderUpdateCommissionRate { get; set; }
        public decimal BilledOrderUpdateAcquirerFeeRate { get; set; }
        public decimal BilledOrderUpdateTotalDebit { get; set; }
        public decimal BilledOrderUpdateTotalCredit { get; set; }
        public decimal BilledOrderUpdateAnticipationFee { get; set; }
        public decimal BilledOrderUpdateAnticipationFeeRate { get; set; }
        public decimal BilledOrderUpdateSmallOrderFee { get; set; }
    }
}
