namespace ViewModels.Estoque
{
    /// <summary>
    /// Filter of the purchase forecast (EstoqueRepository.ConsultaPrevisaoCompra): sales period,
    /// days to project and comma-separated id lists.
    /// </summary>
    public class PrevisaoCompraFiltroViewModel
    {
        public int EmpresaId { get; set; }
        public long EstabelecimentoId { get; set; }
        public long SetorId { get; set; }
        public string Inicio { get; set; }
        public string Fim { get; set; }
        public int QtdeDias { get; set; }
        public string CategoriaId { get; set; }
        public string SecaoId { get; set; }
        public string ProdutoId { get; set; }
    }
}
