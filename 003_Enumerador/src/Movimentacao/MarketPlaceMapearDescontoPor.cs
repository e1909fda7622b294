/*
 * Chooses which discounts to map: all (0), only the marketplace's (1) or only one's own (2).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum MarketPlaceMapearDescontoPor : int
	{
		[Description("Todos")]
		Todos = 0,
		[Description("SomenteDoMarketPlace")]
		SomenteDoMarketPlace = 1,
		[Description("SomenteMeu")]
		SomenteMeu = 2,
	}
}
