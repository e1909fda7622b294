using System.ComponentModel;

namespace Enumerador.Contrato
{
    /// <summary>
    /// Whether a contract addendum adds to or takes from its value.
    /// </summary>
    public enum TipoAditivosContrato
    {
        [Description("Proventos")]
        Proventos = 0,

        [Description("Descontos")]
        Descontos = 1
    }
}
