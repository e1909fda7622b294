using System.ComponentModel;

namespace Enumerador.Financeiro
{
    /// <summary>
    /// Origin of a ledger entry of a financial account, which says which link column holds its ID.
    /// </summary>
    public enum TipoConferenciaEnumerador
    {
        [Description("Pagamento")]
        Pagamento = 0,

        [Description("Suprimento - Pagamento")]
        Suprimento_Pagamento = 1,

        [Description("Estorno")]
        Estorno = 2,

        [Description("Estorno - Suprimento")]
        Estorno_Suprimento = 3,

        [Description("Transferência entre contas - Recebimento")]
        Transferencia_Entre_Contas_Recebimento = 4,

        [Description("Transferência entre contas - Pagamento")]
        Transferencia_Entre_Contas_Pagamento = 5,

        [Description("Suprimento de caixa")]
        Suprimento_Caixa = 6
    }
}
