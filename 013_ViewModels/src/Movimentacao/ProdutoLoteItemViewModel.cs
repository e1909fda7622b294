/*
 * Wraps one item ID used in ProdutoLoteViewModel.Itens.
 */
namespace ViewModels.Movimentacao
{
    public class ProdutoLoteItemViewModel
    {
        public long ItemID { get; set; }

    }
}
