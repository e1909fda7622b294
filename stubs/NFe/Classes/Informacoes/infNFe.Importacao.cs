// Stand-in for NFe.Classes.Informacoes.infNFe of the NF-e class library (not served by any package
// registry): the item, totals, billing, payment and additional-information groups that the
// purchase import (MovimentoRepository.ImportarXml) reads.
using System.Collections.Generic;
using System.Xml.Serialization;
using NFe.Classes.Informacoes.Cobranca;
using NFe.Classes.Informacoes.Detalhe;
using NFe.Classes.Informacoes.Observacoes;
using NFe.Classes.Informacoes.Pagamento;
using NFe.Classes.Informacoes.Total;

namespace NFe.Classes.Informacoes
{
    public partial class infNFe
    {
        [XmlElement("det")] public List<det> det { get; set; }

        public total total { get; set; }

        public cobr cobr { get; set; }

        [XmlElement("pag")] public List<pag> pag { get; set; }

        public infAdic infAdic { get; set; }
    }
}
