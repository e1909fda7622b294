using System.ComponentModel;

namespace Enumerador.GP
{
    /// <summary>
    /// Normal is at 0, the default, and Admissao is at 1.
    /// </summary>
    public enum FaseTipo
    {
        [Description("Normal")]
        Normal = 0,
        [Description("Admissão")]
        Admissao = 1,
    }
}
