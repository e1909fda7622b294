using System.ComponentModel;

namespace Enumerador
{
    /// <summary>
    /// Acquirer whose card statement a reconciliation imports.
    /// </summary>
    public enum ConciliadorImportacaoCartaoCreditoOpcao
    {
        [Description("Rede")]
        Rede = 0,

        [Description("Banrisul")]
        Banrisul = 1,

        [Description("Safra")]
        Safra = 2
    }
}
