/*
 * Pairs a signed byte ID (-128 to 127) with lowercase nome.
 */
namespace ViewModels.Componente{
	public class ComboBoxMuitoPequenoNegativoIDUpper{
		public sbyte ID { get; set; }
		public string nome { get; set; }
	}
}
