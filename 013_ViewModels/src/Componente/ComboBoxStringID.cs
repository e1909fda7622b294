/*
 * Pairs a string id with nome, using lowercase property names.
 */
namespace ViewModels.Componente{
	public class ComboBoxStringID{
		public string id { get; set; }
		public string nome { get; set; }
	}
}
