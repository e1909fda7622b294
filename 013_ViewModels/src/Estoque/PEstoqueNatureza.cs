namespace ViewModels.Estoque
{
    /// <summary>
    /// Natureza values of AtualizaEstoqueProdutoParametroViewModel, the same numbers the stock rows
    /// store (1 in, -1 out).
    /// </summary>
    public static class PEstoqueNatureza
    {
        public const short Entrada = 1;
        public const short Saida = -1;
    }
}
