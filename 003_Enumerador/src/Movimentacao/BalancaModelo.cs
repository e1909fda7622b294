/*
 * Lists scale models at 1 and 3; the default 0 matches no member.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum BalancaModelo : int
	{
		[Description("Toledo - MGV5")]
		ToledoMGV5 = 1,
		[Description("Toledo - MGV6")]
		ToledoMGV6 = 3,
	}
}
