/*
 * Pairs a short ID, spanning -32768 to 32767, with Nome.
 */
namespace ViewModels.Componente{
	public class ComboBoxPequenoIDUpper{
		public short ID { get; set; }
		public string Nome { get; set; }
	}
}
