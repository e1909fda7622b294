/*
 * Plain data holders for cancellation and charge-cancellation records. They use lowercase property
 * names and keep dates and ids as strings, so no date parsing happens when they are filled.
 */
namespace Integration.Conciliador.Ifood
{
    /// <summary>
    /// One cancellation record holding merchant, order, period and cancellation code fields, with a
    /// decimal amount.
    /// </summary>
    public class Cancellations
    {
        public string merchantName { get; set; }
        public string merchantId { get; set; }
        public string orderId { get; set; }
        public string cancellationDate { get; set; }
        public string orderDate { get; set; }
        public decimal amount { get; set; }
        public string liability { get; set; }
        public string operationType { get; set; }
        public string displayId { get; set; }
        public string periodId { get; set; }
        public string cancellationCode { get; set; }
        public string cancellationCodeDescription { get; set; }
    }

    /// <summary>
    /// Unlike Cancellations, carries a payment plan, an expected payment date and transaction
    /// identifiers beside the order and cancellation codes.
    /// </summary>
    public class ChargeCancellations
    {
        public string merchantName { get; set; }
        public string paymentPlan { get; set; }
        public string periodId { get; set; }
        public string expectedPaymentDate { get; set; }
        public string transactionId { get; set; }
        public string transactionDate { get; set; }
        public string transactionDateTime { get; set; }
        public decimal amount { get; set; }
        public string orderId { get; set; }
        public string orderDate { get; set; }    
        public string cancellationCode { get; set; }
        public string cancellationCodeDescription { get; set; }
    }
}
