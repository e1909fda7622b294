namespace ViewModels.Aeb
{
    /// <summary>
    /// One order line (or, when grouping tabs, one order) picked on the tab screen, with the
    /// quantity to take off it.
    /// </summary>
    public class ComandaExclusaoViewModel
    {
        public long PedidoId { get; set; }
        public long PedidoItemId { get; set; }
        public bool Marcado { get; set; }
        public decimal QuantidadeExcluir { get; set; }
    }
}
