using System.ComponentModel;

namespace Enumerador.Frota
{
    /// <summary>
    /// Two MDF-e emitter kinds: transport service providers at 0, the default, and non-providers at
    /// 1.
    /// </summary>
    public enum TipoEmitenteMDFe
    {
        [Description("Transportador de serviço de transporte")]
        TransportadorDeServicoDeTransporte = 0,

        [Description("Não transportador de serviço de transporte")]
        NaoTransportadorDeServicoDeTransporte = 1
    }
}
