/*
 * Picks which product a separate print's difference goes to: parent (0), first (1) or last (2).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum ProdutoImpressaoSeparadaDiferenca : int
	{
		[Description("Produto Pai")]
		ProdutoPai = 0,
		[Description("Primeiro Produto")]
		PrimeiroProduto = 1,
		[Description("Último Produto")]
		UltimoProduto = 2,
	}
}
