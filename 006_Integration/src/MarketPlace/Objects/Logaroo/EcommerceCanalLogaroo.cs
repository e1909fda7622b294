namespace Integration.MarketPlace.Objects.Logaroo
{
    /// <summary>
    /// Sale channel codes of a Logaroo order (sale_channel). Code 13 is sent as a literal for
    /// Delivery App orders, so no member takes it.
    /// </summary>
    public enum EcommerceCanalLogaroo
    {
        Outros = 0,
        iPOS = 1,
        iFoodDelivery = 2,
        Tupi = 3,
        FoodyDelivery = 4,
        Cheese = 5,
        FastFood = 6,
        FomePlano = 7,
    }
}
