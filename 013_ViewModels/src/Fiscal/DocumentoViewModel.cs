/*
 * Presents fiscal document records for listing and filtering. DocumentoViewModel stores raw codes
 * as bytes, shorts and strings and turns them into display text on each read. Enum-backed names
 * come from GenericEnum lookups, the model name from a table attribute lookup, and dates and
 * totals from fixed format strings. DocumentoFiltroViewModel carries search criteria, and
 * DocumentoUltimasNotasPorSerieViewModel carries a Modelo, Serie and Numero with a display name.
 * DocumentoEventosViewModel holds one event with its times, protocol and XML.
 */
using Enumerador;
using Enumerador.Attributes;
using Enumerador.Fiscal;
using System;

namespace ViewModels.Fiscal
{
    public class DocumentoViewModel
    {
        public long ID { get; set; }
        public string PessoaCodigo { get; set; }
        public string PessoaNome { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Emissao { get; set; }
        public DateTime EntradaSaida { get; set; }
        public DateTime? MovimentoFiscal { get; set; }
        public DateTime? Cancelamento { get; set; }
        public bool ContribuinteICMS { get; set; }
        public bool ContribuinteIPI { get; set; }
        public string Modelo { get; set; }
        public short Natureza { get; set; }
        public byte Situacao { get; set; }
        public string Chave { get; set; }
        public string ChaveCancelamento { get; set; }
        public long? NF { get; set; }
        public string Serie { get; set; }
        public byte TipoEmissao { get; set; }
        public decimal TotalNota { get; set; }
        public byte? Ambiente { get; set; }
        public byte Emitente { get; set; }

        /// <summary>
        /// Situacao de Nota
        /// </summary>
        public string SituacaoNome { get { return GenericEnum<DocumentoDFESituacao>.GetDescription((int)Situacao); } }
        /// <summary>
        /// Reads the same Situacao byte as SituacaoNome but looks it up in DocumentoMDFESituacao
        /// instead of DocumentoDFESituacao, so use the getter that matches the kind of document.
        /// </summary>
        public string SituacaoNomeMDFe { get { return GenericEnum<DocumentoMDFESituacao>.GetDescription((int)Situacao); } }

        /// <summary>
        /// Nome da Natureza do Documento
        /// </summary>
        public string NaturezaNome { get { return GenericEnum<DocumentoNatureza>.GetDescription((int)Natureza); } }

        /// <summary>
        /// Se é Producao ou Homologacao
        /// </summary>
        public string AmbienteNome { get { return Ambiente == null ? "Nenhum" : GenericEnum<Ambiente>.GetDescription(Ambiente, ""); } }

        /// <summary>
        /// Nome tipo de Emissao
        /// </summary>
        public string TipoEmissaoNome { get { return GenericEnum<TipoEmissao>.GetDescription((int)TipoEmissao); } }
        /// <summary>
        /// Nome do emitente
        /// </summary>
        public string EmitenteNome { get { return GenericEnum<DocumentoEmitente>.GetDescription((int)Emitente); } }

        /// <summary>
        /// Nome do Tipo de Modelo
        /// </summary>
        public string ModeloNome
        {
            // Finds the OperacaoModelo entry whose Codigo table field equals Modelo and returns
            // its Conteudo, or "" when no entry matches.
            get
            {
                var att = GenericEnum<OperacaoModelo>.GetTabelaAttributeByField(TabelaField.Codigo, Modelo);
                return att == null ? "" : att.Conteudo;
            }
        }

        /// <summary>
        /// Keeps only the date part, and its dashes are literal, unlike the "/" in the getters
        /// below, which follows the current culture.
        /// </summary>
        public string EmissaoFormatadaDate { get { return Emissao.Date.ToString("dd-MM-yyyy"); } }
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } }
        public string EmissaoFormatado { get { return Emissao.ToString("dd/MM/yyyy HH:mm:ss"); } }
        /// <summary>
        /// EntradaSaida shows the date only, while Inclusao and Emissao also show time to the
        /// second.
        /// </summary>
        public string EntradaSaidaFormatado { get { return EntradaSaida.ToString("dd/MM/yyyy"); } }
        /// <summary>
        /// C# concatenation treats a null part as empty, so a missing name yields the code followed
        /// by " - ".
        /// </summary>
        public string Participante { get { return PessoaCodigo + " - " + PessoaNome; } }
        /// <summary>
        /// When the model lookup finds nothing, this still shows Modelo followed by " - ".
        /// </summary>
        public string ModeloFormatado { get { return Modelo + " - " + ModeloNome; } }
        public string TotalNotaFormatado { get { return TotalNota.ToString("N"); } }
    }

    /// <summary>
    /// Search criteria. The numeric fields, such as NF, Natureza, Tipo and Situacao, read as zero
    /// when they are not set.
    /// </summary>
    public class DocumentoFiltroViewModel
    {
        public int EmpresaId { get; set; }
        public long EstabelecimentoId { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        public byte Tipo { get; set; }
        public byte Situacao { get; set; }
        public byte Ambiente { get; set; }
        public string PessoaCodigo { get; set; }
        public long NF { get; set; }
        public string Serie { get; set; }
        public string Chave { get; set; }
        public string Modelo { get; set; }
        public short Natureza { get; set; }
        public byte TipoDocumento { get; set; }
    }

    public class DocumentoUltimasNotasPorSerieViewModel
    {
        public string Modelo { get; set; }
        public string Serie { get; set; }
        public long Numero { get; set; }
        /// <summary>
        /// Only two codes are mapped explicitly: "55" gives "NF-e" and "59" gives "CF-e". Every
        /// other Modelo, including null, falls through to "NFC-e".
        /// </summary>
        public string ModeloNome { get { return this.Modelo == "55" ? "NF-e" : this.Modelo == "59" ? "CF-e" : "NFC-e"; } }
    }

    /// <summary>
    /// Autorizacao is not nullable, so an event without one reads as DateTime.MinValue rather than
    /// null.
    /// </summary>
    public class DocumentoEventosViewModel
    {
        public string Evento { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Autorizacao { get; set; }
        public string Protocolo { get; set; }
        public string XML { get; set; }
    }
}
