// Stand-in for NFe.Classes.Informacoes.Detalhe of the NF-e class library (not served by any package
// registry): an item line, its product group and its taxes, with the members this program reads.
using System.Xml.Serialization;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Federal;

namespace NFe.Classes.Informacoes.Detalhe
{
    public class det
    {
        [XmlAttribute] public int nItem { get; set; }
        public prod prod { get; set; }
        public imposto imposto { get; set; }
    }

    public class prod
    {
        public string cProd { get; set; }
        public string cEAN { get; set; }
        public string xProd { get; set; }
        public string NCM { get; set; }
        public int CFOP { get; set; }
        public string uCom { get; set; }
        public decimal qCom { get; set; }
        public decimal vUnCom { get; set; }
        public decimal vProd { get; set; }
        public decimal? vFrete { get; set; }
        public decimal? vSeg { get; set; }
        public decimal? vDesc { get; set; }
        public decimal? vOutro { get; set; }
    }

    public class imposto
    {
        public ICMS ICMS { get; set; }
        public IPI IPI { get; set; }
        public PIS PIS { get; set; }
        public COFINS COFINS { get; set; }
    }
}
