/*
 * Lists opening-hours kinds and service modes for publishing; each starts at 0, so its first
 * member is the default.
 */
using System.ComponentModel;

namespace Enumerador.Delivery
{
    public enum HorarioFuncionamentoTipo
    {
        [Description("TorritecGO")]
        TorritecGO = 0,
        [Description("Call Center")]
        CallCenter = 1,
        [Description("iCard")]
        iCard = 2,
    }

    public enum PublicacaoAtendimento
    {
        [Description("Somente retirada no local")]
        SomenteRetiradaNoLocal = 0,
        /// <summary>
        /// Pickup plus delivery is 1, between the two single modes; it is a value of its own, not a
        /// flag combination.
        /// </summary>
        [Description("Retirada no local e entrega")]
        RetiradaNoLocalEntrega = 1,
        [Description("Somente entrega")]
        SomenteEntrega = 2,
    }
}
