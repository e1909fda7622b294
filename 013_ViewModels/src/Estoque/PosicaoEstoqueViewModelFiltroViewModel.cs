namespace ViewModels.Estoque
{
    /// <summary>
    /// Filter of the stock position report (EstoqueRepository.ConsultaPosicaoEstoque). PosicaoEstoque:
    /// 1 positive, 2 negative, 3 zero balances; TipoProduto and CategoriaId are id lists.
    /// </summary>
    public class PosicaoEstoqueViewModelFiltroViewModel
    {
        public int EmpresaId { get; set; }
        public long EstabelecimentoId { get; set; }
        public long SetorId { get; set; }
        public int PrecoId { get; set; }
        public string Data { get; set; }
        public string Hora { get; set; }
        public string CategoriaId { get; set; }
        public string TipoProduto { get; set; }
        public int PosicaoEstoque { get; set; }
    }
}
