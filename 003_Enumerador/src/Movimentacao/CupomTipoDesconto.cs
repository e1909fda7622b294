/*
 * Sets how a coupon discounts: percentage (0), fixed value (1) or freight (2).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum CupomTipoDesconto : int
	{
		[Description("Percentual")]
		Percentual = 0,
		[Description("Valor")]
		Valor,
        [Description("Frete")]
        Frete,
    }
}
