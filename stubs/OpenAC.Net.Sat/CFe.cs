// Stand-in for OpenAC.Net.Sat's CF-e SAT documents (CFe and CFeCanc; not served by any package
// registry): the members of a sale or cancellation coupon that this program reads from the XML.
using System;
using System.Globalization;
using System.Xml.Serialization;
using OpenAC.Net.DFe.Core.Document;

namespace OpenAC.Net.Sat
{
    [XmlRoot("CFe")]
    public class CFe : DFeDocument<CFe>
    {
        public CFe()
        {
            InfCFe = new CFeInfCFe();
        }

        [XmlElement("infCFe")]
        public CFeInfCFe InfCFe { get; set; }
    }

    [XmlRoot("CFeCanc")]
    public class CFeCanc : DFeDocument<CFeCanc>
    {
        public CFeCanc()
        {
            InfCFe = new CFeCancInfCFe();
        }

        [XmlElement("infCFe")]
        public CFeCancInfCFe InfCFe { get; set; }
    }

    public class CFeInfCFe
    {
        public CFeInfCFe()
        {
            Ide = new CFeIde();
        }

        /// <summary>"CFe" followed by the 44-digit access key.</summary>
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlElement("ide")]
        public CFeIde Ide { get; set; }
    }

    public class CFeCancInfCFe : CFeInfCFe
    {
        /// <summary>Key of the coupon that this document cancels.</summary>
        [XmlAttribute("chCanc")]
        public string ChCanc { get; set; }
    }

    public class CFeIde
    {
        [XmlElement("nserieSAT")]
        public int NSerieSAT { get; set; }

        [XmlElement("nCFe")]
        public int NCFe { get; set; }

        /// <summary>Issue date and time, from dEmi (yyyyMMdd) and hEmi (HHmmss).</summary>
        [XmlIgnore]
        public DateTime DEmi
        {
            get
            {
                DateTime.TryParseExact((DataEmissao ?? "") + (HoraEmissao ?? "000000"), "yyyyMMddHHmmss",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var data);
                return data;
            }
        }

        [XmlElement("dEmi")]
        public string DataEmissao { get; set; }

        [XmlElement("hEmi")]
        public string HoraEmissao { get; set; }
    }
}
