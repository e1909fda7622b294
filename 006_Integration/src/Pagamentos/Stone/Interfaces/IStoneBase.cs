/*
 * Declares one operation that fetches a token response from the payment provider.
 */
using Integration.Pagamentos.Stone.Models.Responses;

namespace Integration.Pagamentos.Stone.Interfaces
{
    public interface IStoneBase
    {
        StoneTokenResponse GetToken();
    }
}
