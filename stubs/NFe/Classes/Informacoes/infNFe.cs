// Stand-in for NFe.Classes.Informacoes.infNFe of the NF-e class library (not served by any package
// registry): the NF-e information group, with the members this program reads.
using System.Xml.Serialization;
using NFe.Classes.Informacoes.Emitente;
using NFe.Classes.Informacoes.Identificacao;

namespace NFe.Classes.Informacoes
{
    public partial class infNFe
    {
        [XmlAttribute] public string versao { get; set; }

        /// <summary>"NFe" followed by the 44-digit access key.</summary>
        [XmlAttribute] public string Id { get; set; }

        public ide ide { get; set; }

        public emit emit { get; set; }
    }
}
