/*
 * Declares terminal operations: control configuration, activation, deactivation and listing the
 * terminals of an establishment.
 */
using Integration.Pagamentos.Stone.Models.Domains;
using Integration.Pagamentos.Stone.Models.List;
using Integration.Pagamentos.Stone.Models.Payloads;
using Integration.Pagamentos.Stone.Models.Responses;

namespace Integration.Pagamentos.Stone.Interfaces
{
    public interface IStonePOS
    {
        StoneConfigurationResponse ControlConfiguration(PosControlConfiguration configuration);
        StonePosResponse ActivePos(RegisterPos pos);
        /// <summary>
        /// Deactivation needs only the terminal id, while activation takes a full registration
        /// payload.
        /// </summary>
        StonePosResponse DectivePos(string posId);
        StonePosListResponse GetPosList(string establishment);
    }
}
