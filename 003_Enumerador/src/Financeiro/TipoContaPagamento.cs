using System.ComponentModel;

namespace Enumerador
{
    /// <summary>
    /// Direction of a settlement: money paid out or received. Numbered as ContaTipo
    /// (ContaReceber 0, ContaPagar 1).
    /// </summary>
    public enum TipoContaPagamento
    {
        [Description("Pagamento")]
        Pagamento = 1,

        [Description("Recebimento")]
        Recebimento = 0
    }
}
