/*
 * Tax kinds numbered 1 to 8, with one member per tax.
 */
namespace Library.Enumerador
{
    public enum TributoTipo
    {
        ICMS = 1,
        IPI = 2,
        PIS = 3,
        COFINS = 4,
        ISS = 5,
        IR = 6,
        INSS = 7,
        CSLL = 8,
    }
}
