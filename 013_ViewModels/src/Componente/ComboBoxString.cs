/*
 * Pairs a string ID with Nome, using capitalized property names.
 */
namespace ViewModels.Componente{
	public class ComboBoxString{
		public string ID { get; set; }
		public string Nome { get; set; }
	}
}
