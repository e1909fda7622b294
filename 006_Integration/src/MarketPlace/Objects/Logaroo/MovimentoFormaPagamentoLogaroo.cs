namespace Integration.MarketPlace.Objects.Logaroo
{
    /// <summary>
    /// Payment codes of a Logaroo order (payment_code): cash, card or financing, each in person or
    /// already paid online.
    /// </summary>
    public enum MovimentoFormaPagamentoLogaroo
    {
        Especie = 1,
        Cartao = 2,
        CartaoOnline = 3,
        Financiamento = 4,
        FinanciamentoOnline = 5,
    }
}
