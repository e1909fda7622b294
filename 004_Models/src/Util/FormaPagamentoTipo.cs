namespace Models.Util
{
    /// <summary>
    /// FormaPagamento.Tipo as the delivery integrations read it. The values are those of
    /// Enumerador.Financeiro.FormaPagamentoTipo that FormaPagamento.Tipo stores: cash 0, card 1,
    /// credit on term (Crediario) 5, digital wallet such as PIX 7.
    /// </summary>
    public enum FormaPagamentoTipo : byte
    {
        Dinheiro = 0,
        CartaoAvista = 1,
        CartaoAPrazo = 5,
        PIX = 7,
    }
}
