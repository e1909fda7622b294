using System.Collections.Generic;

namespace ViewModels.dbo
{
    /// <summary>
    /// Totals of the "Meu LanroVia" dashboard for the filtered period: revenue (null when no sale
    /// matched) and the totals by salesperson, till operator and establishment.
    /// </summary>
    public class MeuLanroViaHomeViewModel
    {
        public decimal? FaturamentoBruto { get; set; }
        public decimal? FaturamentoDesconto { get; set; }
        public decimal? FaturamentoAcrescimo { get; set; }
        public decimal? FaturamentoFrete { get; set; }
        public decimal? FaturamentoLiquido { get; set; }
        public List<MeuLanroViaPorValorViewModel> TotaisPorVendedor { get; set; }
        public List<MeuLanroViaPorValorViewModel> TotaisPorCaixa { get; set; }
        public List<MeuLanroViaPorValorViewModel> TotaisPorEstabelecimento { get; set; }
    }
}
