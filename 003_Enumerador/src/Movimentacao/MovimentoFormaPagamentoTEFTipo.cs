/*
 * Classifies an electronic payment as TEF (0), digital wallet (1) or POS (2).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum MovimentoFormaPagamentoTEFTipo : int
	{
		[Description("TEF")]
		TEF = 0,
		[Description("Carteira Digital")]
		CarteiraDigital = 1,
		[Description("POS")]
		POS = 2,
	}
}
