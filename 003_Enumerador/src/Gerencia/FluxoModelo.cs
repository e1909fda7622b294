using System.ComponentModel;

namespace Enumerador.Gerencia
{
    /// <summary>
    /// Flow models numbered 0 to 3, from Demanda through Suporte, each with Description text.
    /// </summary>
    public enum FluxoModelo
    {
        [Description("Demanda")]
        Demanda = 0,
        [Description("Desenvolvimento")]
        Desenvolvimento = 1,
        [Description("Qualidade")]
        Qualidade = 2,
        [Description("Suporte")]
        Suporte = 3
    }
}
