// Stand-in for NFe.Classes.Informacoes.Cobranca of the NF-e class library (not served by any package
// registry): the billing group and its instalments, with the members this program reads.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NFe.Classes.Informacoes.Cobranca
{
    public class cobr
    {
        [XmlElement("dup")] public List<dup> dup { get; set; }
    }

    public class dup
    {
        public string nDup { get; set; }
        public DateTime? dVenc { get; set; }
    }
}
