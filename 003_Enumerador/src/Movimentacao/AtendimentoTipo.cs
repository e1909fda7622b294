/*
 * Lists service modes: delivery at 0, then pickup, counter and takeaway up to 3.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum AtendimentoTipo : int
	{
		[Description("Delivery")]
		Delivery = 0,
		[Description("Retirada")]
		Retirada,
		[Description("Balcão")]
		Balcao,
		[Description("Viagem")]
		Viagem,
	}
}
