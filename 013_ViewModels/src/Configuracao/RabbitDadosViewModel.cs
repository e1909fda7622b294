/*
 * Groups Url, Usuario, Senha, Senha64, Vhost and Nome strings into one settings record.
 */
namespace ViewModels.Configuracao{
	public class RabbitDadosViewModel{
		public string Url { get; set; }
		public string Usuario { get; set; }
		public string Senha { get; set; }
		public string Senha64 { get; set; }
		public string Vhost { get; set; }
		public string Nome { get; set; }
	}
}
