/*
 * Carries the outcome of a fiscal document operation: the inherited Success flag and Message, plus
 * the document's identifiers, protocol, XML, a Base64 PDF and lists of manifests. Every member is
 * a plain auto-property with no validation, so the two lists stay null until a caller assigns
 * them.
 */
#region

using System;
using System.Collections.Generic;

using ServicoViewModels.DFe;

#endregion

namespace Library.Utils
{
    public class RetornoDFeViewModel : GenericResult
    {
        #region Public Properties

        public long Numero { get; set; }

        public string Serie { get; set; }

        public string Chave { get; set; }

        public string IdEvento { get; set; }

        public string Protocolo { get; set; }

        public byte Ambiente { get; set; }

        public String Recibo { get; set; }

        public DateTime DataAutorizacao { get; set; }

        public string XML { get; set; }

        public String PDFBase64 { get; set; }

        public String Arquivo { get; set; }

        public int Status { get; set; }

        public bool Contigencia { get; set; }

        /// <summary>
        /// Both lists hold the same element type, and nothing here keeps them in step with each
        /// other.
        /// </summary>
        public List<DFeManifestoViewModel> Manifestos { get; set; }
        
        public List<DFeManifestoViewModel> ManifestoLogs { get; set; }

        #endregion Public Properties
    }
}
