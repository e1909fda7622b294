using System;

namespace ViewModels.Movimentacao
{
    /// <summary>
    /// A product as the till's product grids list it (best sellers, category and name searches):
    /// the item's columns and its price in the chosen price table.
    /// </summary>
    public class ItemTop20ViewModel
    {
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string Imagem { get; set; }
        public bool QuantidadeFracionada { get; set; }
        public decimal Preco { get; set; }
        public byte ProdutoTipo { get; set; }
        public int? CategoriaID { get; set; }
        public bool ImprimirProdutoMontagemSeparado { get; set; }
    }
}
