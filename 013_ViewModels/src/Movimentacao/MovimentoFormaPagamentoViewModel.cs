namespace ViewModels.Movimentacao
{
    /// <summary>
    /// One payment of a sale: the payment form and the amount paid with it.
    /// </summary>
    public class MovimentoFormaPagamentoViewModel
    {
        public string GUID { get; set; }
        public string FormaPagamentoGUID { get; set; }
        public decimal Valor { get; set; }
    }
}
