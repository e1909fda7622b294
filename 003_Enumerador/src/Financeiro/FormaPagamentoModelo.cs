using System.ComponentModel;

namespace Enumerador.Financeiro
{
    /// <summary>
    /// How an online payment form is charged.
    /// </summary>
    public enum FormaPagamentoModelo
    {
        [Description("Terminal")]
        Terminal = 0,

        [Description("PIX")]
        PIX = 1,

        [Description("Internet Banking")]
        InternetBanking = 2
    }
}
