/*
 * Lists digital wallet kinds for TEF, valued 0 to 2, without the Description attributes its
 * neighbours carry.
 */
namespace Enumerador.Movimentacao
{
	public enum CarteiraDigitalTipoTEF : int
	{
		MercadoPago = 0,
		PicPay = 1,
		Pix = 2,
	}
}
