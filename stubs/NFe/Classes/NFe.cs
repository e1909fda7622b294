// Stand-in for NFe.Classes.NFe of the NF-e class library (not served by any package registry): the
// NF-e document, with the members this program reads.
using System.Xml.Serialization;
using NFe.Classes.Informacoes;

namespace NFe.Classes
{
    [XmlRoot("NFe", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class NFe
    {
        public infNFe infNFe { get; set; }
    }
}
