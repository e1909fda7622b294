/*
 * Records one composition entry as a product ID and a quantity.
 */
namespace ViewModels.Migrador
{
    public class ProdutoComposicaoViewModel
    {
        public long ProdutoId { get; set; }
        public decimal Quantidade { get; set; }
    }
}
