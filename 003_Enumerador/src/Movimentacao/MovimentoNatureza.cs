/*
 * Gives a movement's direction as a sign, 1 for entry and -1 for exit, with no member at 0.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum MovimentoNatureza : int
	{
		[Description("Entrada")]
		Entrada = 1,
		[Description("Saída")]
		Saida = -1
	}
}
