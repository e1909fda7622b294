using System.ComponentModel;

namespace Enumerador.Fiscal
{
    /// <summary>
    /// Two tax regimes, numbered 1 and 2. 0, the default value, has no name.
    /// </summary>
    public enum Regime
    {
        [Description("Tributação Normal")]
        TributacaoNormal = 1,

        [Description("Simples Nacional")]
        SimplesNacional = 2
    }
}
