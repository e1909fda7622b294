/*
 * Holds an int id and nome, plus long id2 and identicicacao.
 */
namespace ViewModels.Componente{
	public class ComboBoxMedioID{
		public int id { get; set; }
		public string nome { get; set; }
		public long id2 { get; set; }
		public string identicicacao { get; set; }
	}
}
