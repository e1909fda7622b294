/*
 * Filters adjustment reasons by direction: 0 for all, and MovimentoNatureza's signs, 1 for in and
 * -1 for out.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum AcertoAjusteMotivoNatureza : int
	{
		[Description("Todos")]
		Todos = 0,
		[Description("Entrada")]
		Entrada = 1,
		[Description("Saída")]
		Saida = -1,
	}
}
