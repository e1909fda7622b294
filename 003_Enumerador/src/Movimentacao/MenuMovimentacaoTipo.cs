/*
 * Sets how a menu's items are chosen: all (0), by category, by product, or dynamic (3).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum MenuMovimentacaoTipo : int
	{
		[Description("Todos")]
		Todos = 0,
		[Description("Por Categoria")]
		PorCategoria = 1,
		[Description("Por Produto")]
		PorProduto = 2,
		[Description("Dinâmico")]
		Dinamico = 3
	}
}
