using System.ComponentModel;

namespace Enumerador.Gerencia
{
    /// <summary>
    /// Destinations: Normal at 0, the default, and Implantacao at 1.
    /// </summary>
    public enum FluxoDestino
    {
        [Description("Normal")]
        Normal = 0,
        [Description("Implantação")]
        Implantacao = 1
    }
}
