namespace ViewModels.Aeb
{
    /// <summary>
    /// One assembly option chosen for an order item.
    /// </summary>
    public class PedidoItemMontagemViewModel
    {
        public long ItemId { get; set; }
        public decimal Qtde { get; set; }
        public decimal Total { get; set; }
        public string Observacao { get; set; }
    }
}
