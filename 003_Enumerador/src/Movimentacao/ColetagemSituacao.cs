/*
 * Tracks a collection from open (0) to finished, deleted, returned or reversed, the last at 4.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum ColetagemSituacao : int
	{
		[Description("Aberto")]
		Aberto = 0,
		[Description("Finalizado")]
		Finalizado,
		[Description("Excluído")]
		Excluido,
		[Description("Devolução")]
		Devolucao,
		[Description("Estornado")]
		Estornado,
	}
}
