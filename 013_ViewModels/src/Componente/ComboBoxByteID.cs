/*
 * Holds a byte id, so ids range 0 to 255, and nome.
 */
namespace ViewModels.Componente{
	public class ComboBoxByteID{
		public byte id { get; set; }
		public string nome { get; set; }
	}
}
