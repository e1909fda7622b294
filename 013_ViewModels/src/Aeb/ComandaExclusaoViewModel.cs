namespace ViewModels.Aeb
{
    /// <summary>
    /// One order line picked on the tab screen to be removed or moved to another tab, with the
    /// quantity to take off it.
    /// </summary>
    public class ComandaExclusaoViewModel
    {
        public long PedidoItemId { get; set; }
        public bool Marcado { get; set; }
        public decimal QuantidadeExcluir { get; set; }
    }
}
