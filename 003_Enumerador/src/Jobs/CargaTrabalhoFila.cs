/*
 * Marks a queued workload as sent or not; with no explicit values, Enviado is 0 and NaoEnviado 1.
 */
using System.ComponentModel;

namespace Enumerador.Jobs
{
	public enum CargaTrabalhoFila : int
	{
		[Description("Enviado")]
		Enviado,
		[Description("NaoEnviado")]
		NaoEnviado
	}
}
