// Stand-in for NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS of the NF-e class library
// (not served by any package registry): the ICMS group holding one situation's group.
using System.Xml.Serialization;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos;

namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual
{
    public class ICMS
    {
        [XmlIgnore] public ICMSBasico TipoICMS { get; set; }
    }
}
