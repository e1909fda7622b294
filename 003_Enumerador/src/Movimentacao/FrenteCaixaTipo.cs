/*
 * Lists checkout front ends with the same values 0 to 2 as DispositivoTipo's first three members.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum FrenteCaixaTipo : int
	{
		[Description("Web")]
		Web = 0,
		[Description("Desktop")]
		Desktop,
		[Description("Mobile")]
		Mobile,
    }
}
