/*
 * Holds the display names of three digital wallet kinds as string constants.
 */
namespace Enumerador.Movimentacao
{
    public class SitefCarteiraDigitalTipoConstantes
    {
        public const string MERCADO_PAGO = "Mercado Pago";
        public const string PICPAY = "PicPay";
        public const string PIX = "Pix";
    }
}
