/*
 * Picks the previous (0) or next (1) number for a duplicate lookup.
 */
namespace ViewModels.Fiscal
{
    public enum DFEDuplicidadeBuscaPor
    {
        NumeroAnterior = 0,
        ProximoNumero = 1
    }
}
