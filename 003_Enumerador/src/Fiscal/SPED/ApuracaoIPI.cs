/*
 * Two IPI assessment periods: Mensal at 0, which is the default, and Decendial at 1.
 */
namespace Enumerador.Fiscal.SPED
{
    public enum ApuracaoIPI
    {
        Mensal = 0,
        Decendial = 1
    }
}
