using System.ComponentModel;

namespace Enumerador.Gerencia
{
    /// <summary>
    /// Bug kinds: Normal at 0, the default, and Validacao at 1.
    /// </summary>
    public enum FluxoBugTipo
    {
        [Description("Normal")]
        Normal = 0,

        [Description("Validação")]
        Validacao = 1
    }
}
