namespace Integration.MarketPlace.Objects
{
    /// <summary>
    /// Marketplaces the delivery integrations tell apart when they read Movimento.MarketPlaceTipo.
    /// Where Enumerador.Movimentacao.MarketPlaceTipo names the same marketplace, the value is the
    /// same (Ifood 0, GoomerGO 17, FoodyDelivery 30); the others follow after its last value.
    /// </summary>
    public enum MarketPlaceType : byte
    {
        IFoodDeliveryInn = 0,
        Goomer = 17,
        FoodyDelivery = 30,
        tupi = 40,
        CHEESE = 41,
        MarketPlaceCardapio = 42,
        iFoodMananciais = 43,
    }
}
