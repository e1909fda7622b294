// Stand-in for the DFe.Classes flags of the NF-e class library (not served by any package
// registry): the environment code of a fiscal document (tpAmb).
using System.Xml.Serialization;

namespace DFe.Classes.Flags
{
    public enum TipoAmbiente
    {
        [XmlEnum("1")] Producao = 1,
        [XmlEnum("2")] Homologacao = 2
    }
}
