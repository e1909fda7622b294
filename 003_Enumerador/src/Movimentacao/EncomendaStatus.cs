/*
 * Tracks a custom order from pending through production, ready, out for delivery and delivered to
 * finished or cancelled, plus integration and confirmation states.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum EncomendaStatus : int
	{
		[Description("Pendente")]
		Pendente = 0,
		[Description("Em Produção")]
		EmProducao,
		[Description("Pedido Pronto")]
		PedidoPronto,
		[Description("Saiu para Entrega")]
		SaiuParaEntrega,
		[Description("Entregue")]
		Entregue,
		/// <summary>
		/// Finalizada is 5 yet displays "Finalizado".
		/// </summary>
		[Description("Finalizado")]
		Finalizada,
		[Description("Cancelado")]
		Cancelado,
		[Description("Integrado")]
		Integrado,
		[Description("Não Integrado")]
		NaoIntegrado,
		[Description("Confirmado")]
		Confirmado,
	}
}
