/*
 * Holds a byte id (0 to 255) with a nome string.
 */
namespace ViewModels.Componente{
	public class ComboBoxMuitoPequenoID{
		public byte id { get; set; }
		public string nome { get; set; }
	}
}
