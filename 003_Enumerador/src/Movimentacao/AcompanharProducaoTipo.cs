/*
 * Groups production tracking by sector (0) or by category (1).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum AcompanharProducaoTipo : int
	{
		[Description("Setor")]
		Setor = 0,
		[Description("Categoria")]
		Categoria,
	}
}
