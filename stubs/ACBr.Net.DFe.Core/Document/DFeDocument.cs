// Stand-in for ACBr.Net.DFe.Core's DFeDocument<T> (not served): loads a fiscal document from its XML.
// Each document type reads its own fields from the XML root (Ler).
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace ACBr.Net.DFe.Core.Document
{
    public abstract class DFeDocument<TDocument> where TDocument : DFeDocument<TDocument>, new()
    {
        public static TDocument Load(Stream stream, Encoding encoding = null)
        {
            XDocument xml;
            using (var reader = new StreamReader(stream, encoding ?? Encoding.UTF8))
                xml = XDocument.Load(reader);
            var documento = new TDocument();
            documento.Ler(xml.Root);
            return documento;
        }

        protected abstract void Ler(XElement root);
    }
}
