namespace Models.Util
{
    /// <summary>
    /// Card operators the delivery integrations tell apart in FormaPagamento.OperacaoTipo, with the
    /// codes of Enumerador.Financeiro.Operadora (REDE 6, CETELEM 16).
    /// </summary>
    public enum FormaPagamentoOperacaoTipo
    {
        Redecard = 6,
        Cetelem = 16,
    }
}
