/*
 * Holds search input for ProdutoLote: a filter code, an establishment, a record count and a
 * category.
 */
namespace ViewModels.Movimentacao
{
    public class ProdutoLotePesquisaViewModel
    {
        public byte Filtro { get; set; }
        public long EstabelecimentoID { get; set; }
        public int Registros { get; set; }
        public int CategoriaID { get; set; }

    }
}
