/*
 * Tracks a quote as open (0), used (1), expired (2) or deleted (3).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum OrcamentoSituacao : int
	{
		[Description("Aberta")]
		Aberta = 0,
		[Description("Utilizado")]
		Utilizado = 1,
		[Description("Vencido")]
		Vencido = 2,
		[Description("Excluído")]
		Excluido = 3
    }
}
