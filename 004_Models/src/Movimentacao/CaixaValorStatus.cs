namespace Models.Movimentacao
{
    /// <summary>
    /// Values of CaixaValor.StatusReInformado: 0 until the amount is entered again at the
    /// conference.
    /// </summary>
    public static class CaixaValorStatus
    {
        public const byte JA_RE_INFORMADO = 1;
    }
}
