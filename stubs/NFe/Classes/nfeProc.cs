// Stand-in for NFe.Classes.nfeProc of the NF-e class library (not served by any package registry):
// the authorised NF-e envelope (the note and its protocol), read by XML deserialisation.
using System.Xml.Serialization;
using NFe.Classes.Protocolo;

namespace NFe.Classes
{
    [XmlRoot("nfeProc", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProc
    {
        [XmlAttribute] public string versao { get; set; }

        public NFe NFe { get; set; }

        public protNFe protNFe { get; set; }
    }
}
