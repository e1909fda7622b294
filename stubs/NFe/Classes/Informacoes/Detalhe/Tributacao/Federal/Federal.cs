// Stand-in for NFe.Classes.Informacoes.Detalhe.Tributacao.Federal of the NF-e class library (not
// served by any package registry): the IPI, PIS and COFINS groups with the variants this program
// reads (taxed IPI, rate-based PIS and COFINS).
using System.Xml.Serialization;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos;

namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Federal
{
    public abstract class IPIBasico { }
    public abstract class PISBasico { }
    public abstract class COFINSBasico { }

    public class IPI
    {
        [XmlElement("IPITrib", typeof(IPITrib))]
        public IPIBasico TipoIPI { get; set; }
    }

    public class IPITrib : IPIBasico
    {
        public CSTIPI CST { get; set; }
        public decimal? vBC { get; set; }
        public decimal? pIPI { get; set; }
        public decimal? vIPI { get; set; }
    }

    public class PIS
    {
        [XmlElement("PISAliq", typeof(PISAliq))]
        public PISBasico TipoPIS { get; set; }
    }

    public class PISAliq : PISBasico
    {
        public CSTPIS CST { get; set; }
        public decimal vBC { get; set; }
        public decimal pPIS { get; set; }
        public decimal vPIS { get; set; }
    }

    public class COFINS
    {
        [XmlElement("COFINSAliq", typeof(COFINSAliq))]
        public COFINSBasico TipoCOFINS { get; set; }
    }

    public class COFINSAliq : COFINSBasico
    {
        public CSTCOFINS CST { get; set; }
        public decimal vBC { get; set; }
        public decimal pCOFINS { get; set; }
        public decimal vCOFINS { get; set; }
    }
}
