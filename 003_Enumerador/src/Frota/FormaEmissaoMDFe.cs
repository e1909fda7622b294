using System.ComponentModel;
namespace Enumerador.Frota
{
    /// <summary>
    /// Normal is at 0, the default, and Contigencia is at 1. FormaEmissaoTipo numbers these two as
    /// 1 and 2.
    /// </summary>
    public enum FormaEmissaoMDFe
    {
        [Description("Normal")]
        Normal = 0,

        [Description("Contingência")]
        Contigencia = 1
    }
}
