namespace ViewModels.Estoque
{
    /// <summary>
    /// Parameters of one change to an item's sector balance (ItemEstoque) made by
    /// EstoqueRepository.AtualizaEstoqueProduto; Natureza is one of PEstoqueNatureza's values.
    /// </summary>
    public class AtualizaEstoqueProdutoParametroViewModel
    {
        public long EstabelecimentoId { get; set; }
        public long SetorId { get; set; }
        public short Natureza { get; set; }
        public bool NovoRegistro { get; set; }
        public bool VenderSemEstoque { get; set; }
        public decimal QtdeNovo { get; set; }
        public decimal QtdeVelho { get; set; }
    }
}
