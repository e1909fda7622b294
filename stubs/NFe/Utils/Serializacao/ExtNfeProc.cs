// Stand-in for NFe.Utils.Serializacao.ExtNfeProc of the NF-e class library (not served by any
// package registry): the name under which the program's XML viewer loads an nfeProc.
using NFe.Classes;

namespace NFe.Utils.Serializacao
{
    public static class ExtNfeProc
    {
        /// <summary>Reads an authorised NF-e envelope from its XML text.</summary>
        public static nfeProc CarregarDeXmlString(this nfeProc nfeProc, string xmlString)
        {
            return NFe.Xml.Ler<nfeProc>(xmlString);
        }
    }
}
