using System;

namespace ViewModels.Estoque
{
    /// <summary>
    /// A supplier's price for one quotation item (ID is the CotacaoCompraItem's).
    /// </summary>
    public class CotacaoCompraCompararPrecoFornecedorItemViewModel
    {
        public long ID { get; set; }
        public decimal Preco { get; set; }
        public byte PrazoDias { get; set; }
        public decimal Quantidade { get; set; }
        public DateTime? ValidadePreco { get; set; }
    }
}
