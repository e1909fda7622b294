/*
 * Holds one item's new value, with two price-table ids kept side by side.
 */
namespace ViewModels.Movimentacao
{
    public class AlteracaoPrecoLoteViewModel
    {
        public long ItemID { get; set; }
        public int PrecoID { get; set; }
        public int PrecoIDPesquisa { get; set; }
        public decimal NovoValor { get; set; }
    }
}
