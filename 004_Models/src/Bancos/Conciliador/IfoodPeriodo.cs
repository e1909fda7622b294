/*
 * Entity classes for an establishment's reconciliation data: each has a Key ID, an
 * EstabelecimentoConciliacaoID and an Inclusao time next to its imported fields, with money as
 * decimal and identifiers such as OrderId, PeriodId and DisplayId as strings. No navigation
 * properties link the classes; they only share value fields such as OrderId and PeriodId.
 * IfoodPeriodo describes a span from Inicio to Fim with a status byte, a message, a retry count
 * and a set of bool flags named after data kinds.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Bancos.Conciliador
{
    /// <summary>
    /// Only TransactionDateTime is nullable here; every other DateTime is non-nullable, so a loaded
    /// row needs a value in each of those columns.
    /// </summary>
    public class IfoodChargeCancellations
    {
        [Key]
        public long ID { get; set; }
        /// <summary>
        /// A plain long with no navigation property; under EF conventions it does not by itself
        /// define a relationship to another entity.
        /// </summary>
        public long EstabelecimentoConciliacaoID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime ExpectedPaymentDate { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime? TransactionDateTime { get; set; }
        public DateTime OrderDate { get; set; }
        public string MerchantName { get; set; }
        public string PaymentPlan { get; set; }
        public string PeriodId { get; set; }
        public string TransactionId { get; set; }
        public string OrderId { get; set; }
        public string CancellationCode { get; set; }
        public string CancellationCodeDescription { get; set; }
        /// <summary>
        /// decimal keeps amounts in base ten, so a value like 0.10 is held without binary rounding.
        /// </summary>
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// Compared with IfoodChargeCancellations it adds MerchantId, Liability, OperationType and
    /// DisplayId, and dates the cancellation with CancellationDate instead of transaction and
    /// expected-payment dates.
    /// </summary>
    public class IfoodCancellations
    {
        [Key]
        public long ID { get; set; }
        public long EstabelecimentoConciliacaoID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime CancellationDate { get; set; }
        public DateTime OrderDate { get; set; }
        public string MerchantName { get; set; }
        public string MerchantId { get; set; }
        public string PeriodId { get; set; }
        public string OrderId { get; set; }
        public string Liability { get; set; }
        public string OperationType { get; set; }
        public string DisplayId { get; set; }
        public string CancellationCode { get; set; }
        public string CancellationCodeDescription { get; set; }
        public decimal Amount { get; set; }


    }

    /// <summary>
    /// TotalAmount, TaxPolAmount and NetAmount are three separate stored values; nothing here
    /// derives NetAmount from the other two, so whatever fills the row must keep them consistent.
    /// </summary>
    public class IfoodAdjustmentsBenefits
    {
        [Key]
        public long ID { get; set; }
        public long EstabelecimentoConciliacaoID { get; set; }
        public DateTime Inclusao { get; set; }
        public string OrderId { get; set; }
        public DateTime OrderDate { get; set; }
        public string DisplayId { get; set; }
        public string MerchantId { get; set; }
        public string DocumentNumber { get; set; }
        public DateTime ExpectedPaymentDate { get; set; }
        public string PeriodId { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TaxPolAmount { get; set; }
        public decimal NetAmount { get; set; }
        /// <summary>
        /// Numeric event code kept beside the free-text TypeEvent; the class does not tie the two
        /// together.
        /// </summary>
        public int CodeEvent { get; set; }
        public string TypeEvent { get; set; }
        public DateTime AdjustmentDate { get; set; }
    }

    /// <summary>
    /// Has the same order, document and payment-date fields as IfoodAdjustmentsBenefits but no net
    /// amount, event or adjustment-date fields.
    /// </summary>
    public class IfoodSalesBenefits
    {
        [Key]
        public long ID { get; set; }
        public long EstabelecimentoConciliacaoID { get; set; }
        public DateTime Inclusao { get; set; }
        public string OrderId { get; set; }
        public DateTime OrderDate { get; set; }
        public string MerchantId { get; set; }
        public string DocumentNumber { get; set; }
        public DateTime ExpectedPaymentDate { get; set; }
        public string PeriodId { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TaxPolAmou { get; set; }
    }
    /// <summary>
    /// Flat record with one property per source field, grouped by prefix: Payment fields are
    /// strings describing the payment, Billing fields are decimal amounts and rates, and
    /// TransferExpected fields hold the expected transfer date and bank account.
    /// </summary>
    public class IfoodSales
    {
        [Key]
        public long ID { get; set; }
        public long EstabelecimentoConciliacaoID { get; set; }

        public DateTime Inclusao { get; set; }

        /// <summary>
        /// OrderDate and OrderDateTime are both full DateTime values; the class does not strip the
        /// time from either, and the same holds for the two LastProcessing properties.
        /// </summary>
        public DateTime OrderDateTime { get; set; }

        public string OrderId { get; set; }

        public DateTime OrderDate { get; set; }

        public DateTime LastProcessingDate { get; set; }

        public DateTime LastProcessingDateTime { get; set; }

        public string OrderStatus { get; set; }

        public string CompanyName { get; set; }

        public string DocumentNumber { get; set; }

        public string BusinessModelOrder { get; set; }

        public string PeriodId { get; set; }

        public string DeliveryProviderType { get; set; }

        public string SalesChannel { get; set; }

        public string DisplayId { get; set; }

        public string PaymentType { get; set; }

        public string PaymentMethod { get; set; }

        public string PaymentBrand { get; set; }

        public string PaymentLiability { get; set; }

        public string PaymentCardNumber { get; set; }

        public string PaymentNsu { get; set; }

        public decimal BillingGmv { get; set; }

        public decimal BillingTotalBag { get; set; }

        public decimal BillingDeliveryFee { get; set; }

        public decimal BillingBenefitIfood { get; set; }

        public decimal BillingBenefitMerchant { get; set; }

        public decimal BillingCommission { get; set; }

        public decimal BillingAcquirerFee { get; set; }

        public decimal BillingDeliveryCommission { get; set; }

        public decimal BillingCommissionRate { get; set; }

        public decimal BillingAcquirerFeeRate { get; set; }

        public decimal BillingTotalDebit { get; set; }

        public decimal BillingTotalCredit { get; set; }

        public decimal BillingAnticipationFee { get; set; }

        public decimal BillingAnticipationFeeRate { get; set; }

        public decimal BillingSmallOrderFee { get; set; }

        public DateTime TransferExpectedTransferDate { get; set; }

        /// <summary>
        /// Bank, branch and account numbers are strings, so leading zeros survive, and their check
        /// digits are kept apart in the Digit properties.
        /// </summary>
        public string TransferExpectedBankAccountBankNumber { get; set; }

        public string TransferExpectedBankAccountBankName { get; set; }

        public string TransferExpectedBankAccountBranchCode { get; set; }

        public string TransferExpectedBankAccountBranchCodeDigit { get; set; }

        public string TransferExpectedBankAccountAccountNumber { get; set; }

        public string TransferExpectedBankAccountAccountNumberDigit { get; set; }
    }
    /// <summary>
    /// The class does not check that Inicio comes before Fim; any such rule has to be kept by
    /// whatever creates the row.
    /// </summary>
    public class IfoodPeriodo
    {
        [Key]
        public long ID { get; set; }
        public long EstabelecimentoConciliacaoID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        /// <summary>
        /// A byte, so the status code ranges from 0 to 255; the class itself gives no meaning to
        /// any code.
        /// </summary>
        public byte Situacao { get; set; }
        public string Mensagem { get; set; }
        /// <summary>
        /// A byte counter: incremented past 255 in an unchecked context it wraps back to 0.
        /// </summary>
        public byte Tentativas { get; set; }
        /// <summary>
        /// Each flag is false on a new instance and they are independent of one another, so any mix
        /// of them can be set.
        /// </summary>
        public bool Sales { get; set; }
        public bool SalesBenefits { get; set; }
        public bool SalesAdjustments { get; set; }
        public bool AdjustmentsBenefits { get; set; }
        public bool Payments { get; set; }
        public bool PaymentDetails { get; set; }
        public bool Occurences { get; set; }
        public bool MaintenanceFees { get; set; }
        public bool IncomeTaxes { get; set; }
        public bool ChargeCancellations { get; set; }
        public bool Cancellations { get; set; }
        public bool Period { get; set; }
    }
}
