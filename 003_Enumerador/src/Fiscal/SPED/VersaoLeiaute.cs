namespace Enumerador.Fiscal.SPED
{
    /// <summary>
    /// Layout versions whose value is the name's number minus 100, e.g. Versao107 is 7.
    /// </summary>
    public enum VersaoLeiaute
    {
        Versao100 = 0,
        Versao101 = 1,
        Versao102 = 2,
        Versao103 = 3,
        Versao104 = 4,
        Versao105 = 5,
        Versao106 = 6,
        Versao107 = 7,
        Versao108 = 8,
        Versao109 = 9,
        Versao110 = 10,
        Versao111 = 11
    }
}
