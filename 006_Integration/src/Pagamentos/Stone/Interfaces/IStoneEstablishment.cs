using Integration.Pagamentos.Stone.Models.List;
using Integration.Pagamentos.Stone.Models.Payloads;
using Integration.Pagamentos.Stone.Models.Responses;

namespace Integration.Pagamentos.Stone.Interfaces
{
    public interface IStoneEstablishment
    {
        /// <summary>
        /// Lists one page (from 1) of the merchant establishments registered with the provider.
        /// </summary>
        StoneEstablishmentsListResponse GetEstablishments(int pagina = 1);
        StoneRegisterResponse RegisterEstablishment(RegisterEstablishment register);
        /// <summary>
        /// Returns the same response type as registration, keyed by establishment identifier.
        /// </summary>
        StoneRegisterResponse GetEstablishment(string Establishment);
        /// <summary>
        /// Removes the establishment's registration; returns only a generic status response.
        /// </summary>
        StoneResponse UnRegisterEstablishment(string Establishment);
    }
}
