/*
 * Says whether delivery is own (0) or by a third party (1).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum MarketPlaceEntrega : int
	{
		[Description("Própria")]
		Propria = 0,
		[Description("Terceiro")]
		Terceiro = 1,
	}
}
