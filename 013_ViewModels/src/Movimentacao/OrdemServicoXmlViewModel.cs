/*
 * Holds the values of one issued service document: number, verification codes, service value, tax
 * amounts, base and rate, net value, service list and municipal codes, description text and the
 * linked service. Only ValorServicos and ValorLiquidoNfse get "N"-formatted string copies, and all
 * amounts are stored as supplied.
 */
namespace ViewModels.Movimentacao
{
    public class OrdemServicoXmlViewModel
    {
        public int Numero { get; set; }
        public int CodigoVerificacao { get; set; }
        public string CodigoVerificacaoMaracaunau { get; set; }
        public decimal ValorServicos { get; set; }
        public int IssRetido { get; set; }
        public decimal ValorIss { get; set; }
        public decimal BaseCalculo { get; set; }
        public decimal Aliquota { get; set; }
        public decimal ValorLiquidoNfse { get; set; }
        public decimal ValorIssRetido { get; set; }
        public int ItemListaServico { get; set; }
        public string CodigoTributacaoMunicipio { get; set; }
        public string Discriminacao { get; set; }        
        public int MunicipioPrestacaoServico { get; set; }
        public long ServicoID { get; set; }
        public string ServicoCodigo { get; set; }
        public string ServicoNome { get; set; }
        public string ValorServicosFormatado => ValorServicos.ToString("N");
        public string ValorLiquidoNfseFormatado => ValorLiquidoNfse.ToString("N");
    }
}
