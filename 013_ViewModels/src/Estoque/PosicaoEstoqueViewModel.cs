namespace ViewModels.Estoque
{
    /// <summary>
    /// One item of the stock position report, as the query returns it.
    /// </summary>
    public class PosicaoEstoqueViewModel
    {
        public string ItemCodigo { get; set; }
        public string ItemNome { get; set; }
        public byte Tipo { get; set; }
        public bool QuantidadeFracionada { get; set; }
        public decimal Quantidade { get; set; }
        public decimal PrecoCompra { get; set; }
        public decimal PrecoVenda { get; set; }
    }
}
