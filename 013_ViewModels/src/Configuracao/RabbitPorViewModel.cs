/*
 * Pairs a Guid identifier with a Nome string.
 */
namespace ViewModels.Configuracao{
	public class RabbitPorViewModel{
		public System.Guid GUID { get; set; }
		public string Nome { get; set; }
	}
}
