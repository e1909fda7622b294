// Stand-in for NFe.Classes.Protocolo.protNFe of the NF-e class library (not served by any package
// registry): the authorisation protocol of an NF-e.
using System.Xml.Serialization;

namespace NFe.Classes.Protocolo
{
    public class protNFe
    {
        [XmlAttribute] public string versao { get; set; }

        public infProt infProt { get; set; }
    }

    public class infProt
    {
        [XmlAttribute] public string Id { get; set; }

        public string chNFe { get; set; }

        public string dhRecbto { get; set; }

        public string nProt { get; set; }

        public int cStat { get; set; }

        public string xMotivo { get; set; }
    }
}
