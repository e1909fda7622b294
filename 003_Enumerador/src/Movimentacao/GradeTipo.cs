/*
 * Lays a grid out by column (1) or row (2); 0 has no member.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum GradeTipo : int
	{
		[Description("Coluna")]
		Coluna = 1,
		[Description("Linha")]
		Linha = 2
	}
}
