using System.ComponentModel;

namespace Enumerador.Fiscal
{
    /// <summary>
    /// Barcode kinds whose value equals the GTIN digit count, e.g. GTIN13 is 13. Referencia is 0
    /// even though it is declared last.
    /// </summary>
    public enum Gtin
    {
        [Description("GTIN-8")]
        GTIN8 = 8,
        [Description("GTIN-12")]
        GTIN12 = 12,
        [Description("GTIN-13")]
        GTIN13 = 13,
        [Description("GTIN-14")]
        GTIN14 = 14,
        [Description("Referência")]
        Referencia = 0
    }
}
