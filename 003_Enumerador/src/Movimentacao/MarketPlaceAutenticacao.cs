/*
 * Sets how marketplace orders are accepted: a password to view and create (0), the establishment
 * accepting (1), or the customer ordering straight to the kitchen printer (2).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum MarketPlaceAutenticacao : int
	{
		[Description("Solicitar senha para visualizar e criar pedido")]
		SolicitarSenhaParaVisualizarECriarPedido = 0,
		[Description("Próprio estabelecimento aceita o pedido")]
		ProprioEstabelecimentoCceitaOPedido = 1,
		[Description("Cliente fazer pedido e imprimir na cozinha sem inteferência")]
		ClienteFazerPedidoEImprimirNaCozinhaSemInteferencia = 2,
	}
}
