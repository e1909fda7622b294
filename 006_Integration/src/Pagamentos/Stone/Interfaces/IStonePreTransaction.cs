/*
 * Declares pre-transaction operations that return the same response type.
 */
using Integration.Pagamentos.Stone.Models.Payloads;
using Integration.Pagamentos.Stone.Models.Responses;

namespace Integration.Pagamentos.Stone.Interfaces
{
    public interface IStonePreTransaction
    {
        /// <summary>
        /// Creation takes a full payload, while deletion and lookup need only the pre-transaction
        /// id.
        /// </summary>
        StonePreTransactionResponse CreatePreTransaction(PreTransaction pretransaction);
        StonePreTransactionResponse DeletePreTransaction(string pretransactionId);
        StonePreTransactionResponse SinglePreTransaction(string pretransactionId);
    }
}
