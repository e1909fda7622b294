/*
 * Chooses whether creating an order needs a password (0) or not (2); no member has 1.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum CardapioDigitalTipo : int
	{
		[Description("Utilizar senha para criar pedido")]
		UtilizarSenhaParaCriarPedido = 0,
		[Description("Sem senha")]
		SemSenha = 2,
	}
}
