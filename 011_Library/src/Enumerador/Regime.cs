/*
 * Tax regime codes; DFeSAT maps only SimplesNacional to the SAT SN setting.
 */
namespace Library.Enumerador
{
    public enum Regime
    {
        TributacaoNormal = 1,
        SimplesNacional = 2
    }
}
