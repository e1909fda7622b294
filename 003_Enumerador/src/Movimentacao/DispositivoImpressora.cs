/*
 * Picks a device's printer kind: thermal at 0, A4 at 1, and one more at 2.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum DispositivoImpressora : int
	{
		[Description("Térmica")]
		Termica = 0,
		[Description("A4")]
		A4,
        [Description("LX300")]
		LX300,
	}
}
