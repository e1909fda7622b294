// Stand-in for NFe.Classes.Informacoes.Identificacao.ide of the NF-e class library (not served by
// any package registry): the identification group, with the members this program reads.
using System;
using System.Globalization;
using System.Xml.Serialization;
using DFe.Classes.Flags;

namespace NFe.Classes.Informacoes.Identificacao
{
    public class ide
    {
        public string natOp { get; set; }

        /// <summary>Emission date of the layouts before 3.10; MinValue when the XML carries dhEmi.</summary>
        public DateTime dEmi { get; set; }

        /// <summary>Emission date and time as the XML writes it (dhEmi).</summary>
        [XmlElement("dhEmi")] public string ProxyDhEmi { get; set; }

        /// <summary>Emission date and time read from dhEmi (default when the XML has none).</summary>
        [XmlIgnore]
        public DateTimeOffset dhEmi
        {
            get { return string.IsNullOrEmpty(ProxyDhEmi) ? default(DateTimeOffset) : DateTimeOffset.Parse(ProxyDhEmi, CultureInfo.InvariantCulture); }
            set { ProxyDhEmi = value.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture); }
        }

        /// <summary>Exit/entry date and time, when the XML has it.</summary>
        [XmlIgnore] public DateTimeOffset? dhSaiEnt { get; set; }

        [XmlElement("dhSaiEnt")]
        public string ProxyDhSaiEnt
        {
            get { return dhSaiEnt.HasValue ? dhSaiEnt.Value.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture) : null; }
            set { dhSaiEnt = string.IsNullOrEmpty(value) ? (DateTimeOffset?)null : DateTimeOffset.Parse(value, CultureInfo.InvariantCulture); }
        }

        public int serie { get; set; }

        public long nNF { get; set; }

        public TipoAmbiente tpAmb { get; set; }
    }
}
