/*
 * Tracks a movement as open (1), authorized (2) or cancelled (3); 0 has no member.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum MovimentoSituacao : int
	{
		[Description("Aberta")]
		Aberta = 1,
		[Description("Autorizado")]
		Autorizado = 2,
		[Description("Cancelado")]
		Cancelado = 3
	}
}
