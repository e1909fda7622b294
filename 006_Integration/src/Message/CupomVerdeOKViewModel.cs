/*
 * Body of a successful receipt upload: print mode, message and QR code, plus three named
 * print-mode strings.
 */
namespace Integration.Message
{
    public class CupomVerdeOKViewModel
    {
        public const string NAO_IMPRIMIR = "NAO_IMPRIMIR";
        public const string REDUZIDO = "REDUZIDO";
        public const string COMPLETO = "COMPLETO";
        public string impressao { get; set; }
        public string mensagem { get; set; }
        public string qrCode { get; set; }
    }
}
