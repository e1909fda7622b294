using System;
using System.Collections.Generic;

namespace Integration.ConciliacaoBancaria.Modelos
{
    /// <summary>
    /// A bank statement read from an OFX file: the account it belongs to, the period it covers and
    /// its transactions as the bank wrote them.
    /// </summary>
    public class Extract
    {
        public Extract()
        {
            Transactions = new List<Transaction>();
        }

        public BankAccount BankAccount { get; set; }

        public DateTime InitialDate { get; set; }

        public DateTime FinalDate { get; set; }

        public List<Transaction> Transactions { get; set; }
    }

    public class BankAccount
    {
        public Bank Bank { get; set; }

        public string AgencyCode { get; set; }

        public string AccountCode { get; set; }
    }

    public class Bank
    {
        /// <summary>The bank's number (BANKID), e.g. 1 or 341.</summary>
        public int Code { get; set; }

        public string Name { get; set; }
    }

    /// <summary>One statement line: its id (FITID), type (TRNTYPE: CREDIT, DEBIT, OTHER, PAYMENT...), date, signed value and memo.</summary>
    public class Transaction
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public DateTime Date { get; set; }

        public double TransactionValue { get; set; }

        public string Description { get; set; }

        public long Checksum { get; set; }
    }
}
