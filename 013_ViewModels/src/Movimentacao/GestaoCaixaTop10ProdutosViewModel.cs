namespace ViewModels.Movimentacao
{
    /// <summary>
    /// One of the ten best-selling products of a set of sales, by total value.
    /// </summary>
    public class GestaoCaixaTop10ProdutosViewModel
    {
        public string Produto { get; set; }
        public decimal ValorTotal { get; set; }
    }
}
