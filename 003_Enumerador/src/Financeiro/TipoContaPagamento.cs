using System.ComponentModel;

namespace Enumerador
{
    /// <summary>
    /// Direction of a settlement: money paid out or received.
    /// </summary>
    public enum TipoContaPagamento
    {
        [Description("Pagamento")]
        Pagamento = 0,

        [Description("Recebimento")]
        Recebimento = 1
    }
}
