/*
 * Carries a long id, codigo, nome and a byte ProdutoTipo.
 */
namespace ViewModels.Componente{
	public class ComboBoxGrandeID{
		public long id { get; set; }
		public string codigo { get; set; }
		public string nome { get; set; }
		public byte ProdutoTipo { get; set; }
	}
}
