/*
 * Holds one CNPJCPF string; DFeViewModel keeps a list of these in AutorizacaoDownload.
 */
namespace ServicoViewModel.DFe {
    public class DFeAutorizacaoDownloadViewModel  {
        public string CNPJCPF { get; set; }
    }
}
