/*
 * Tracks a task from pending, in progress and finished to archived, valued 0 to 3.
 */
using System.ComponentModel;

namespace Enumerador.Gerencia
{
	public enum TarefasStatus : int
	{
		[Description("Pendente")]
		Pendente = 0,
		[Description("Em Andamento")]
		EmAndamento = 1,
		[Description("Finalizado")]
		Finalizado = 2,
		[Description("Arquivado")]
		Arquivado = 3,
	}
}
