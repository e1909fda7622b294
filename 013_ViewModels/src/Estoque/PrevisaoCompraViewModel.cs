namespace ViewModels.Estoque
{
    /// <summary>
    /// One item of the purchase forecast: the query's columns and the suggested quantity worked out
    /// from them.
    /// </summary>
    public class PrevisaoCompraViewModel
    {
        public string ItemNome { get; set; }
        public string ItemCodigo { get; set; }
        public bool QuantidadeFracionada { get; set; }
        public decimal QuantidadeVendida { get; set; }
        public decimal QuantidadeVendidaDias { get; set; }
        public decimal EstoqueMinimo { get; set; }
        public decimal EstoqueMaximo { get; set; }
        public decimal CustoTotal { get; set; }
        public decimal Estoque { get; set; }
        public decimal Quantidade { get; set; }
    }
}
