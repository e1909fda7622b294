/*
 * Holds a signed byte id, so ids span -128 to 127.
 */
namespace ViewModels.Componente{
	public class ComboBoxMuitoPequenoNegativoID{
		public sbyte id { get; set; }
		public string nome { get; set; }
	}
}
