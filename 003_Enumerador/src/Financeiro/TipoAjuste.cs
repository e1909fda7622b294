using System.ComponentModel;

namespace Enumerador.Financeiro
{
    /// <summary>
    /// Kind of adjustment that a card acquirer reports beside the sales it settles.
    /// </summary>
    public enum TipoAjuste
    {
        [Description("Vendas")]
        VendaVendas = 0,

        [Description("Taxa de garantia")]
        TaxadeGarantia = 1,

        [Description("Outros")]
        Outros = 2
    }
}
