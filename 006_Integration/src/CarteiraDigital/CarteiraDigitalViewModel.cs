/*
 * Holds the provider-neutral fields that CarteiraDigitalService fills: identifier, QR image and
 * link from Cobrar; authorization code, status and expired flag from Status; and the raw JSON of
 * both.
 */
namespace Integration.CarteiraDigital
{
    public class CarteiraDigitalViewModel
    {
        public string CodigoAutorizacao { get; set; }
        public string Identificacao { get; set; }
        public string JSONPagamento { get; set; }
        public string JSONAutorizado { get; set; }
        public string QrCode { get; set; } //base64 image
        public string Link { get; set; }
        public string Status { get; set; }
        public bool Expirado { get; set; }
    }
}
