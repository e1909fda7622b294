namespace ViewModels.Estoque
{
    /// <summary>
    /// One item and establishment of the replenishment report: the query's columns and the
    /// purchase suggestion worked out from them.
    /// </summary>
    public class ReposicaoEstoqueViewModel
    {
        public string EstabelecimentoNome { get; set; }
        public long ItemID { get; set; }
        public string Codigo { get; set; }
        public string ItemNome { get; set; }
        public bool QuantidadeFracionada { get; set; }
        public decimal Atual { get; set; }
        public decimal Entrada { get; set; }
        public decimal Saida { get; set; }
        public decimal Reservado { get; set; }
        public decimal EstoqueMinimo { get; set; }
        public decimal EstoqueMaximo { get; set; }
        public decimal Custo { get; set; }
        public decimal TransferenciaPendenteEntrada { get; set; }
        public decimal TransferenciaPendenteSaida { get; set; }
        public decimal QuantidadeSugestaoCompra { get; set; }
    }
}
