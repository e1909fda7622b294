/*
 * Marks a purchase as deleted (1) or normal (2); no member has 0.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum CompraSituacao : int
	{
		[Description("Excluido")]
		Excluido = 1,
		[Description("Normal")]
		Normal
	}
}
