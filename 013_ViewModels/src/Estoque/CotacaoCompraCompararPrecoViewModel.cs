using System.Collections.Generic;

namespace ViewModels.Estoque
{
    /// <summary>
    /// The price comparison of one quotation: per supplier (or per chosen item) what was picked or
    /// quoted; Finalizar closes the quotation.
    /// </summary>
    public class CotacaoCompraCompararPrecoViewModel
    {
        public long ID { get; set; }
        public bool Finalizar { get; set; }
        public List<CotacaoCompraCompararPrecoItemViewModel> Itens { get; set; } = new List<CotacaoCompraCompararPrecoItemViewModel>();
    }
}
