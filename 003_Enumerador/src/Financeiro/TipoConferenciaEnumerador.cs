using System.ComponentModel;

namespace Enumerador.Financeiro
{
    /// <summary>
    /// Origin of a ledger entry of a financial account, which says which link column holds its ID.
    /// Numbered as the callers' ConferenciaTipo codes; 0 (opening balance) links nothing.
    /// </summary>
    public enum TipoConferenciaEnumerador
    {
        [Description("Pagamento")]
        Pagamento = 1,

        [Description("Suprimento - Pagamento")]
        Suprimento_Pagamento = 2,

        [Description("Estorno")]
        Estorno = 3,

        [Description("Estorno - Suprimento")]
        Estorno_Suprimento = 4,

        [Description("Transferência entre contas - Recebimento")]
        Transferencia_Entre_Contas_Recebimento = 5,

        [Description("Transferência entre contas - Pagamento")]
        Transferencia_Entre_Contas_Pagamento = 6,

        [Description("Suprimento de caixa")]
        Suprimento_Caixa = 7
    }
}
