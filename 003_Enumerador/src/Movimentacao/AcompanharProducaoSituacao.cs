/*
 * Tracks a production item as pending, in production or finished, valued 0 to 2.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum AcompanharProducaoSituacao
	{
		[Description("Pendente")]
		Pendente = 0,
		[Description("EmProducao")]
		EmProducao = 1,
		[Description("Finalizado")]
		Finalizado = 2,
	}
}
