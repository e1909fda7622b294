/*
 * Declares a single-transaction lookup, keyed by a parameter named as a pre-transaction id.
 */
using Integration.Pagamentos.Stone.Models.Responses;

namespace Integration.Pagamentos.Stone.Interfaces
{
    public interface IStoneTransaction
    {
        StoneTransactionResponse SingleTransaction(string pretransactionId);
    }
}
