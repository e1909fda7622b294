/*
 * Chooses whether a run produces (0) or processes (1) an item.
 */
using System.ComponentModel;

namespace Enumerador.Manufatura
{
	public enum ProducaoTipo : int
	{
		[Description("Produzir")]
		Produzir = 0,
		[Description("Beneficiar")]
		Beneficiar,
	}
}
