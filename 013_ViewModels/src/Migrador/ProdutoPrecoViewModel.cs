/*
 * Gives one price ID its price and profit values.
 */
namespace ViewModels.Migrador
{
    public class ProdutoPrecoViewModel
    {
        public byte PrecoId { get; set; }
        public decimal Preco { get; set; }
        public decimal Lucro { get; set; }
    }
}
