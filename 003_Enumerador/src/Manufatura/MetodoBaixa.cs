/*
 * Chooses whether stock is written off by exploding the product (0) or manually (1).
 */
using System.ComponentModel;

namespace Enumerador.Manufatura
{
	public enum MetodoBaixa : int
	{
		[Description("Baixa por explosão")]
		BaixaPorExplosao = 0,
		[Description("Manual")]
		Manual,
	}
}
