// Stand-in for the NF-e class library's federal tax situation code lists (not served by any package
// registry): the codes of the IPI, PIS and COFINS variants this program reads; a member's name is
// its prefix and two-digit code.
using System.Xml.Serialization;

namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos
{
    public enum CSTIPI
    {
        [XmlEnum("00")] ipi00 = 0,
        [XmlEnum("49")] ipi49 = 49,
        [XmlEnum("50")] ipi50 = 50,
        [XmlEnum("99")] ipi99 = 99
    }

    public enum CSTPIS
    {
        [XmlEnum("01")] pis01 = 1,
        [XmlEnum("02")] pis02 = 2
    }

    public enum CSTCOFINS
    {
        [XmlEnum("01")] cofins01 = 1,
        [XmlEnum("02")] cofins02 = 2
    }
}
