/*
 * Grades a logged event as error, warning or success, valued 0 to 2.
 */
using System.ComponentModel;

namespace Enumerador.Gerencia
{
	public enum LogEventoTipo : int
	{
		[Description("Erro")]
		Erro = 0,
		[Description("Atenção")]
		Atencao = 1,
		[Description("Sucesso")]
		Sucesso = 2,
	}
}
