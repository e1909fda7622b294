/*
 * Entity for the IfoodPaymentDetails table, holding the payment data of one order. Rows are keyed
 * by OrderId rather than by period. Each carries method, brand, card, acquirer, NSU and
 * authorization code fields plus refund date, type and value, and is linked to a reconciliation
 * record through EstabelecimentoConciliacaoID.
 */
namespace Models.Bancos.Conciliador
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class IfoodPaymentDetails
    {
        [Key]
        public long ID { get; set; }
        public long EstabelecimentoConciliacaoID { get; set; }
        public DateTime Inclusao { get; set; }
        public string OrderId { get; set; }
        /// <summary>
        /// All three payment dates are non-nullable DateTime columns, so a row without a refund
        /// still needs some value here.
        /// </summary>
        public DateTime PaymentRefundDate { get; set; }
        public DateTime PaymentPaymentDate { get; set; }
        public DateTime PaymentUpdatedAt { get; set; }
        public string PaymentStatus { get; set; }
        public string PaymentType { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentBrand { get; set; }
        public string PaymentLiability { get; set; }
        public string PaymentCardNumber { get; set; }
        public string PaymentAcquirer { get; set; }
        public string PaymentNsu { get; set; }
        public string PaymentAuthCode { get; set; }
        public string PaymentRefundType { get; set; }
        public decimal PaymentRefundValue { get; set; }
    }
}
