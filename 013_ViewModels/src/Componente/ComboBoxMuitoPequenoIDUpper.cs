/*
 * Pairs a byte ID, 0 to 255, with a capitalized Nome.
 */
namespace ViewModels.Componente{
	public class ComboBoxMuitoPequenoIDUpper{
		public byte ID { get; set; }
		public string Nome { get; set; }
	}
}
