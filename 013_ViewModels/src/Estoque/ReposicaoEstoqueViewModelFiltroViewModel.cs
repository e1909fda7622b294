/*
 * A plain bag of settable properties with no logic or validation. Unlike the purchase filters it
 * has no DateTime conversion, so Inicio and Fim stay as text for the caller to parse.
 */
namespace ViewModels.Estoque
{
    /// <summary>
    /// Filter of the stock replenishment report (EstoqueRepository.ConsultaReposicaoEstoque); the
    /// *Id members are comma-separated id lists.
    /// </summary>
    public class ReposicaoEstoqueViewModelFiltroViewModel
    {
        public int EmpresaId { get; set; }
        public long EstabelecimentoId { get; set; }
        public string EstabelecimentoNome { get; set; }
        public string EstabelecimentoSelecionadoNome { get; set; }
        public string Inicio { get; set; }
        public string Fim { get; set; }
        public int QtdeDias { get; set; }
        /// <summary>
        /// Only EstabelecimentoId is a single numeric id; SetorId and the id members after it are
        /// strings.
        /// </summary>
        public string SetorId { get; set; }
        public string ItemId { get; set; }
        public string CategoriaId { get; set; }
        public string SecaoId { get; set; }
        public string CorId { get; set; }
        public string TamahoId { get; set; }
        public string MarcaId { get; set; }
        public string FabricanteId { get; set; }
    }
}
