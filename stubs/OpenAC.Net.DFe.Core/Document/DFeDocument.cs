// Stand-in for OpenAC.Net.DFe.Core.Document.DFeDocument of OpenAC.Net.DFe.Core (not served by any
// package registry): a fiscal document loaded from its XML, keeping the text it was read from.
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace OpenAC.Net.DFe.Core.Document
{
    public abstract class DFeDocument<TDocument> where TDocument : DFeDocument<TDocument>
    {
        /// <summary>The XML text the document was loaded from.</summary>
        [XmlIgnore]
        public string Xml { get; protected set; }

        /// <summary>Reads the document from a stream in the given encoding.</summary>
        public static TDocument Load(Stream stream, Encoding encoding = null)
        {
            string xml;
            using (var leitor = new StreamReader(stream, encoding ?? Encoding.UTF8))
                xml = leitor.ReadToEnd();

            using (var texto = new StringReader(xml))
            {
                var documento = (TDocument)new XmlSerializer(typeof(TDocument)).Deserialize(texto);
                documento.Xml = xml;
                return documento;
            }
        }
    }
}
