namespace ViewModels.Movimentacao
{
    /// <summary>
    /// Sales of a register under one price table: its total and number of orders.
    /// </summary>
    public class PosicaoCaixaPrecoViewModel
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public decimal Total { get; set; }
        public int NroPedidos { get; set; }
    }
}
