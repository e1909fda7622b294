namespace ViewModels.Estoque
{
    /// <summary>
    /// One counted item of a stock count (BalancoItem) with its item, category and unit names, as
    /// the count and comparison screens list it.
    /// </summary>
    public class BalancoItemViewModel
    {
        public long ID { get; set; }
        public long BalancoID { get; set; }
        public long ItemID { get; set; }
        public byte ProdutoTipo { get; set; }
        public string Codigo { get; set; }
        public string ItemNome { get; set; }
        public string CategoriaNome { get; set; }
        public int MedidaID { get; set; }
        public string MedidaNome { get; set; }
        public decimal EstoqueAtual { get; set; }
        public decimal Contagem1 { get; set; }
        public decimal Contagem2 { get; set; }
        public decimal Contagem3 { get; set; }
        public decimal ContagemAjustada { get; set; }
        public decimal ContagemFinal { get; set; }
        public decimal Custo { get; set; }
        public byte Situacao { get; set; }
    }
}
