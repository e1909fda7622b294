/*
 * Order-level counterpart of AcompanharProducaoSituacao: 0 and 1 match it, but 2 means released
 * rather than finished.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum AcompanharProducaoSituacaoPedido
	{
		[Description("Pendente")]
		Pendente = 0,
		[Description("EmProducao")]
		EmProducao = 1,
		[Description("Liberado")]
		Liberado = 2,
	}
}
