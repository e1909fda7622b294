using System.ComponentModel;

namespace Enumerador.Financeiro
{
    /// <summary>
    /// How a parcel of a payment condition is priced: a share of the total, a fixed amount, or what is left.
    /// </summary>
    public enum TipoPrecionamentoCondicaoPagamentoEnumerador
    {
        [Description("Porcentagem")]
        Porcentagem = 0,

        [Description("Valor em reais")]
        Valor_Em_Reais = 1,

        [Description("Valor restante")]
        Valor_Restante = 2
    }
}
