namespace Integration.MarketPlace.Objects.Logaroo
{
    /// <summary>
    /// Status of a Logaroo order as sent in its status field: Aberto for an order scheduled for
    /// later, Entrega for one to be delivered now.
    /// </summary>
    public enum StatusJogo
    {
        Aberto = 1,
        Entrega = 2,
    }
}
