namespace ViewModels.Movimentacao
{
    /// <summary>A part (complement or composition item) printed under an item of a production ticket.</summary>
    public class ImpressaoItemProducaoMontagemViewModel
    {
        public string ItemCodigo { get; set; }
        public string ItemNome { get; set; }
        public decimal Quantidade { get; set; }
        public bool QuantidadeFracionada { get; set; }
        public string Observacao { get; set; }
        public bool ExibirCodigoProduto { get; set; }
    }
}
