/*
 * Records a price update as not processed (0), processed (1) or processed with errors (2).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum AtualizaPrecoStatusTipo : int
	{
		[Description("Nao Processado")]
		NaoProcessado = 0,
		[Description("Processado")]
		Processado,
		[Description("Processado Com Erros")]
		ProcessadoComErros,
	}
}
