// Stand-in for NFe.Utils.NFe.ExtNFe / ExtNfeProc of the NF-e class library (not served by any
// package registry): loading an NF-e or an nfeProc from its XML text.
using System.IO;
using System.Xml.Serialization;
using NFe.Classes;

namespace NFe.Utils.NFe
{
    public static class ExtNFe
    {
        /// <summary>Reads an NF-e from its XML text; the given instance only picks the type.</summary>
        public static Classes.NFe CarregarDeXmlString(this Classes.NFe nfe, string xmlString)
        {
            return Xml.Ler<Classes.NFe>(xmlString);
        }
    }

    public static class ExtNfeProc
    {
        /// <summary>Reads an authorised NF-e envelope from its XML text.</summary>
        public static nfeProc CarregarDeXmlString(this nfeProc nfeProc, string xmlString)
        {
            return Xml.Ler<nfeProc>(xmlString);
        }
    }

    internal static class Xml
    {
        internal static T Ler<T>(string xml)
        {
            using (var leitor = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }
    }
}
