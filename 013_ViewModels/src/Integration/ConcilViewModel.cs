/*
 * Two flat records with no behaviour. ConcilViewModel describes one installment row with amounts,
 * identifiers, bank details and dates. ConcilBandeiraProduto is an id, name and code entry. Dates
 * such as paymentDate, saleDate, createdAt and adjustmentDate are kept as strings, so any parsing
 * or format check happens wherever they are read. Money fields are decimals, which keeps sums free
 * of binary floating-point rounding.
 */
namespace ViewModels.Integration
{
    public class ConcilViewModel
    {
        public string id { get; set; }
        public string pfj { get; set; }
        public string branch { get; set; }
        public string merchant { get; set; }
        /// <summary>
        /// installmentIndex and installmentCount are independent integers; nothing here enforces
        /// that the index lies within the count or whether it starts at zero or one.
        /// </summary>
        public int installmentIndex { get; set; }
        public int installmentCount { get; set; }
        public decimal installmentAmount { get; set; }
        public decimal installmentNetAmount { get; set; }
        public decimal grossAmount { get; set; }
        public decimal netAmount { get; set; }
        public int acquirerId { get; set; }
        public int brandId { get; set; }
        public int productId { get; set; }
        public string nsu { get; set; }
        public string authorization { get; set; }
        public string paymentDate { get; set; }
        public decimal administrationFee { get; set; }
        public string status { get; set; }
        public string saleReconciliationStatus { get; set; }
        public string invoice { get; set; }
        public string advanceCode { get; set; }
        public decimal advanceFeeAmount { get; set; }
        public string bankCode { get; set; }
        public string bankAgency { get; set; }
        public string bankAccount { get; set; }
        public string tid { get; set; }
        public string terminal { get; set; }
        public string captureChannel { get; set; }
        public string saleDate { get; set; }
        public string cardNumber { get; set; }
        public string classification { get; set; }
        public string transactionType { get; set; }
        public decimal discount { get; set; }
        public decimal markupAmount { get; set; }
        public decimal schemeFeeAmount { get; set; }
        public decimal interchangeAmount { get; set; }
        public decimal chargeAmount { get; set; }
        public string summary { get; set; }
        public string uniqueId { get; set; }
        public string createdAt { get; set; }
        public string adjustmentDate { get; set; }
        public decimal adjustmentAmount { get; set; }
    }

    /// <summary>
    /// A plain id, name and code triple; code is a string kept separately from the integer id, and
    /// nothing here ties the two together.
    /// </summary>
    public class ConcilBandeiraProduto
    {
        public int id { get; set; }
        public string name { get; set; }
        public string code { get; set; }
    }
}
