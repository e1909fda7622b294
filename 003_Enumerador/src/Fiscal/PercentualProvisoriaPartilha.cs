using System.ComponentModel;
namespace Enumerador.Fiscal
{
    /// <summary>
    /// Provisional sharing percentages whose integer value is the percentage itself. For example,
    /// the second member is 60, so a cast gives the rate directly.
    /// </summary>
    public enum PercentualProvisoriaPartilha
    {
        [Description("40% em 2016")]
        _40_em_2016 = 40,

        [Description("60% em 2017")]
        _60_em_2017 = 60,

        [Description("80% em 2018")]
        _80_em_2018 = 80,

        [Description("100% a partir de 2019")]
        _100_a_partir_de_2019 = 100
    }
}
