/*
 * Pairs a long ID with Nome, using capitalized property names.
 */
namespace ViewModels.Componente{
	public class ComboBoxGrandeIDUpper{
		public long ID { get; set; }
		public string Nome { get; set; }
	}
}
