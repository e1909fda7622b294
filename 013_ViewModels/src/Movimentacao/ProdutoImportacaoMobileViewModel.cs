/*
 * Holds a product row for mobile import: id, code, name, measure, GTIN, and an optional measure ID
 * and factor.
 */
namespace ViewModels.Movimentacao
{
    public class ProdutoImportacaoMobileViewModel
    {
        public long id { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string Medida { get; set; }
        public string GTIN { get; set; }
        public int? MedidaID { get; set; }
        public decimal? Fator { get; set; }
    }
}
