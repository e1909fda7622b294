using System.ComponentModel;

namespace Enumerador.Fiscal.NFSe
{
    /// <summary>
    /// Three tax-situation answers numbered 1 to 3, each with Description text. 0 is unnamed.
    /// </summary>
    public enum SituacaoTributaria
    {
        [Description("Sim")]
        Sim = 1,

        [Description("Não")]
        Nao = 2,

        [Description("Substituição")]
        Substituição = 3
    }
}
