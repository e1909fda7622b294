using System.ComponentModel;

namespace Enumerador.Fiscal
{
    /// <summary>
    /// Whether a document names a carrier.
    /// </summary>
    public enum OperacaoTransportadorTipo
    {
        [Description("Sem transportador")]
        SemTransportador = 0,

        [Description("Transportador")]
        Transportador = 1
    }
}
