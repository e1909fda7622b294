/*
 * Entity for the IfoodPayments table, one payout per row. It holds the payout's period, status,
 * transaction code, type and total amount. The destination bank account is spread over flat
 * columns: bank, branch, account, check digits and holder document. Each row is linked to a
 * reconciliation record through EstabelecimentoConciliacaoID.
 */
namespace Models.Bancos.Conciliador
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class IfoodPayments
    {
        [Key]
        public long ID { get; set; }
        public long EstabelecimentoConciliacaoID { get; set; }
        public DateTime Inclusao { get; set; }
        /// <summary>
        /// The expected, next and confirmed execution dates are all non-nullable DateTime columns,
        /// so each must hold a value.
        /// </summary>
        public DateTime ExpectedExecutionDate { get; set; }
        public DateTime NextExecutionDate { get; set; }
        public DateTime ConfirmedPaymentDate { get; set; }
        public string PeriodId { get; set; }
        public string Identificador { get; set; }
        public string Status { get; set; }
        public string TransactionCode { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Lower-case name; EF maps the column with this exact spelling.
        /// </summary>
        public decimal totalAmount { get; set; }
        public string BankAccountBankName { get; set; }
        public string BankAccountBankNumber { get; set; }
        public string BankAccountBranchCode { get; set; }
        public string BankAccountBranchCodeDigit { get; set; }
        public string BankAccountNumber { get; set; }
        public string BankAccountNumberDigit { get; set; }
        public string BankAccountDocumentType { get; set; }
        public string BankAccountDocumentNumber { get; set; }
        public string BankAccountDocumentDocumentHolderName { get; set; }
    }
}
