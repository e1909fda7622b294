/*
 * Classifies stock movements as count (1), purchase (2) or sale (3); 0 has no member.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum EstoqueTipo : int
	{
		[Description("Balanço")]
		Balanco = 1,
		[Description("Compra")]
		Compra,
		[Description("Venda")]
		Venda
	}
}
