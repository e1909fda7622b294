using System.ComponentModel;

namespace Enumerador.Financeiro
{
    /// <summary>
    /// How a payment condition splits the total into parcels.
    /// </summary>
    public enum TipoCondicaoPagamentoEnumerador
    {
        [Description("Parcelas iguais")]
        Parcelas_Iguais = 0,

        [Description("Parcelas conforme informadas")]
        Igual_Parcela_Conforme_Informada = 1
    }
}
