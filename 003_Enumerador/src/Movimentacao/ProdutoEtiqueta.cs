/*
 * Lists product label barcode layouts, each pairing a 4, 5 or 6 digit product code with a quantity
 * or a 6-digit total price.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum ProdutoEtiqueta : int
	{
		[Description("Código do produto e quantidade (5 dígitos - Código do Produto)")]
		CodigoDoProdutoQuantidade5DigitosProduto = 0,
		[Description("Código do produto e preço (5 díg. cód. produto e 6 díg. preço total)")]
		CodigoDoProdutoPrecoCincoDigitoCodigoProdutoSeisDigitoPrecoTotal,
		[Description("Código do produto e quantidade (6 dígitos - Código do Produto)")]
		CodigoDoProdutoQuantidade6DigitosProduto,
        /// <summary>
        /// Declaration order, not digit count, sets the values: the 5-digit quantity layout is 0,
        /// the 6-digit one 2, this 4-digit one 3, and the 6-digit price layout 4.
        /// </summary>
        [Description("Código do produto e quantidade (4 dígitos - Código do Produto)")]
		CodigoDoProdutoQuantidade4DigitosProduto,
		[Description("Código do produto e preço (6 díg. cód. produto e 6 díg. preço total)")]
		CodigoDoProdutoPrecoSeisDigitoCodigoProdutoSeisDigitoPrecoTotal,
        /// <summary>
        /// Nenhum jumps to 10, leaving 5 to 9 without members.
        /// </summary>
        [Description("Nenhum")]
		Nenhum = 10
    }
}
