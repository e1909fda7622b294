/*
 * Pairs an int ID with Nome, using capitalized property names.
 */
namespace ViewModels.Componente{
	public class ComboBoxMedioIDUpper{
		public int ID { get; set; }
		public string Nome { get; set; }
	}
}
