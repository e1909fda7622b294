using System.Collections.Generic;

namespace ViewModels.Estoque
{
    /// <summary>
    /// A supplier's answer in the price comparison: the quotation item chosen from it (ItemID) or
    /// its terms and quoted prices (Itens).
    /// </summary>
    public class CotacaoCompraCompararPrecoItemViewModel
    {
        public long ItemID { get; set; }
        public long PessoaID { get; set; }
        public string FormaPagamento { get; set; }
        public string Observacao { get; set; }
        public List<CotacaoCompraCompararPrecoFornecedorItemViewModel> Itens { get; set; } = new List<CotacaoCompraCompararPrecoFornecedorItemViewModel>();
    }
}
