namespace ViewModels.Movimentacao
{
    /// <summary>
    /// Quantity and total sold under one category in a register's position.
    /// </summary>
    public class PosicaoCaixaCategoriaViewModel
    {
        public string Categoria { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Total { get; set; }
    }
}
