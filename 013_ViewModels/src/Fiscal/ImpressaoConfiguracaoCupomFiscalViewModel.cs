/*
 * Holds three receipt print settings: a satisfaction survey flag, its link and its message.
 */
using Newtonsoft.Json;

namespace ViewModels.Fiscal
{
    public class ImpressaoConfiguracaoCupomFiscalViewModel
    {
        public bool PesquisaSatisfacao { get; set; }
        public string PesquisaSatisfacaoLink { get; set; }
        public string PesquisaSatisfacaoMensagem { get; set; }
    }
}
