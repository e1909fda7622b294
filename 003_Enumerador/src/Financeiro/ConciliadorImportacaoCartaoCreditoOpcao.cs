using System.ComponentModel;

namespace Enumerador
{
    /// <summary>
    /// Acquirer whose card statement a reconciliation imports (ConciliacaoFinanceira.Conciliador):
    /// Rede as in ConciliacaoFinanceiraConciliador; Banrisul and Safra, which that enum lacks, after its last.
    /// </summary>
    public enum ConciliadorImportacaoCartaoCreditoOpcao
    {
        [Description("Rede")]
        Rede = 5,

        [Description("Banrisul")]
        Banrisul = 18,

        [Description("Safra")]
        Safra = 19
    }
}
