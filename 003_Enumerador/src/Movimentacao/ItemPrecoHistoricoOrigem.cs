/*
 * Records where a price history entry came from: manual (0), purchase (1) or integration (2).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum ItemPrecoHistoricoOrigem : int
	{
		[Description("Manual")]
		Manual = 0,
		[Description("Compra")]
		Compra = 1,
		[Description("Integração")]
		Integracao = 2
	}
}
