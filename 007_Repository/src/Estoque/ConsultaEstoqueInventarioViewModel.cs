/*
 * Plain data shape for an inventory stock query row: product identity, cost, unit, establishment
 * and quantity, with no behaviour of its own.
 */
namespace Repository.Estoque
{
    public class ConsultaEstoqueInventarioViewModel
    {
        public long ID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public decimal Custo { get; set; }
        public string Unidade { get; set; }
        public long EstabelecimentoID { get; set; }
        public decimal Quantidade { get; set; }
    }
}
