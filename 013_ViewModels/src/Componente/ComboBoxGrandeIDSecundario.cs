/*
 * Holds two long ids, id and idSecundario, plus nome and ProdutoTipo.
 */
namespace ViewModels.Componente{
	public class ComboBoxGrandeIDSecundario{
		public long id { get; set; }
		public long idSecundario { get; set; }
		public string nome { get; set; }
		public byte ProdutoTipo { get; set; }
	}
}
