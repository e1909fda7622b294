using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum ComissaoMovimentoModalidade : int
	{
		[Description("Balcão")]
		Balcao = 0,
		[Description("Ordem Serviço")]
		OrdemServico,
		[Description("Comanda")]
		Comanda,
		[Description("Encomenda")]
		Encomenda,
		[Description("Mesa")]
		Mesa = 5,
		[Description("(Todos)")]
		Todos = 100
	}
}
