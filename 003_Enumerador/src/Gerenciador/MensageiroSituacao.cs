/*
 * Tracks a message from pending (0) through processing and success to confirmed (3), with error
 * kept apart at 4.
 */
using System.ComponentModel;

namespace Enumerador.Gerenciador
{
	public enum MensageiroSituacao : int
	{
		[Description("Pendente")]
		Pendente = 0,
		[Description("EmProcessamento")]
		EmProcessamento = 1,
		[Description("Sucesso")]
		Sucesso = 2,
		[Description("Confirmado")]
		Confirmado = 3,
		[Description("Erro")]
		Erro = 4,
	}
}
