using System.ComponentModel;

namespace Enumerador.Gerencia
{
    /// <summary>
    /// Flow types: Bug at 0, the default, and Melhoria at 1.
    /// </summary>
    public enum FluxoTipo
    {
        [Description("Bug")]
        Bug = 0,
        [Description("Melhoria")]
        Melhoria = 1
    }
}
