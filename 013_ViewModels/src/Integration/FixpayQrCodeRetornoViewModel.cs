/*
 * Pairs a data object holding pix_link, emv and imagem_base64 strings with a separate json string
 * field.
 */
namespace ViewModels.Integration
{
    public class FixpayQrCodeRetornoViewModel
    {
        public FixpayQrCodeViewModel data { get; set; }
        public string json { get; set; }
    }

    public class FixpayQrCodeViewModel
    {
        public string pix_link { get; set; }
        public string emv { get; set; }
        public string imagem_base64 { get; set; }
    }
}
