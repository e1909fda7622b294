/*
 * Places the digital menu as local (0) or remote (1).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum CardapioDigitalModelo : int
	{
		[Description("Local")]
		Local = 0,
		[Description("Remoto")]
		Remoto = 1,
	}
}
