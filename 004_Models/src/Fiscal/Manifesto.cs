/*
 * Entity Framework mapping of a manifest row in Fiscal.Manifesto. It keeps the situation, the
 * access key, the authorization, manifest and download times, the last NSU, an optional event with
 * justification and protocol, party fields (CNPJCPF, xNome, IE), totals and the stored XML.
 * Situacao and Evento are enum bytes that the NotMapped SituacaoNome and EventoNome turn into text
 * through GenericEnum. TrackChanges registers the type with the change-tracking code under a label
 * and a path.
 */
using Enumerador;
using Enumerador.Fiscal;
using Enumerador.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [TrackChanges("Manifesto", "Fiscal/Manifesto")]
    [Table("Fiscal.Manifesto")]
    public class Manifesto
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public byte Status { get; set; }

        public int EmpresaID { get; set; }

        public long EstabelecimentoID { get; set; }

        public long? DocumentoID { get; set; }

        /// <summary>
        /// The change-tracking code describes this byte with DocumentoDFESituacao, whereas
        /// SituacaoNome looks the same byte up in ManifestoSituacao.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.EnumTabelaReferenciada, typeof(DocumentoDFESituacao))]
        public byte Situacao { get; set; }

        public string Chave { get; set; }

        public DateTime Autorizacao { get; set; }

        /// <summary>
        /// Manifestada, Baixada and EntradaRealizada are nullable, so null means no time has been
        /// stored for that step.
        /// </summary>
        public DateTime? Manifestada { get; set; }

        public DateTime? Baixada { get; set; }

        public long UltimoNSU { get; set; }

        public byte? Evento { get; set; }
        
        public string Justificativa { get; set; }

        public string Protocolo { get; set; }
        
        public long? PessoaID { get; set; }

        public long? NFeNumero { get; set; }
        public string NFeSerie { get; set; }
        public decimal? NFeTotal { get; set; }

        public DateTime? EntradaRealizada { get; set; }

        public string CNPJCPF { get; set; }

        public string xNome { get; set; }

        public string IE { get; set; }

        public decimal vNF { get; set; }

        public string XMLDocumentoAutorizado { get; set; }

        public string Rejeicao { get; set; }

        public string Arquivo { get; set; }

        #region Navegação
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }

        #endregion

        #region Campos Fora do Padrão do Database

        #region Data
        [NotMapped]
        public string SituacaoNome { get { return GenericEnum<ManifestoSituacao>.GetDescription(Situacao); } }

        /// <summary>
        /// EventoNome tests for null first, so a missing event gives an empty string without
        /// calling GenericEnum at all.
        /// </summary>
        [NotMapped]
        public string EventoNome { get { return (this.Evento == null ? "" : GenericEnum<ManifestoEvento>.GetDescription(this.Evento, "")); } }

        #endregion

        #endregion

    }
}
