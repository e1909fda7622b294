/*
 * Tags a movement reason as cancellation (0) or reversal (1).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum MovimentoMotivoTipo : int
	{
		[Description("Cancelamento")]
		Cancelamento = 0,
		[Description("Estorno")]
		Estorno
	}
}
