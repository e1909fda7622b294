/*
 * Maps the header row of Fiscal.Documento for Entity Framework. Foreign keys tie it to its
 * company, establishment, operation, nature of operation, price list, people and transport
 * municipality, and it holds fourteen child collections. Stored totals, tax amounts, keys and XML
 * texts sit beside NotMapped members that Entity Framework never reads or writes: date strings,
 * GUID strings, extra flags and codes, and SituacaoNome, which is derived from Situacao on each
 * read. Situacao and the other status fields are plain bytes, and the nested enums give names to
 * some of their values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Fiscal;

namespace Models.Fiscal
{
    /// <summary>
    /// A fiscal document (NF-e, NFC-e, CF-e, NFS-e, MDF-e or a third party's note) with its totals, transport data and children.
    /// </summary>
    [Table("Fiscal.Documento")]
    public class Documento
    {
        public Documento()
        {
            // Each child collection starts as an empty HashSet, so a new document can collect
            // items, payments and references before it is saved, without null checks. A HashSet
            // ignores a second Add of the same object.
            this.DocumentoDocumentoReferenciado = new HashSet<DocumentoDocumentoReferenciado>();
            this.DocumentoFormaPagamento = new HashSet<DocumentoFormaPagamento>();
            this.DocumentoInformacaoComplementar = new HashSet<DocumentoInformacaoComplementar>();
            this.DocumentoIntegracao = new HashSet<DocumentoIntegracao>();
            this.DocumentoItem = new HashSet<DocumentoItem>();
            this.DocumentoMDFeLocalCarregamento = new HashSet<DocumentoMDFeLocalCarregamento>();
            this.DocumentoMDFeLocalDescarregamento = new HashSet<DocumentoMDFeLocalDescarregamento>();
            this.DocumentoMDFeNFe = new HashSet<DocumentoMDFeNFe>();
            this.DocumentoMDFeUFPercurso = new HashSet<DocumentoMDFeUFPercurso>();
            this.DocumentoMDFeVeiculoTracao = new HashSet<DocumentoMDFeVeiculoTracao>();
            this.DocumentoMovimento = new HashSet<DocumentoMovimento>();
            this.DocumentoNFS = new HashSet<DocumentoNFS>();
            this.DocumentoTransportador = new HashSet<DocumentoTransportador>();
            this.DocumentoVolume = new HashSet<DocumentoVolume>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public byte Ambiente { get; set; }
        public decimal COFINSValor { get; set; }
        public string CPFCNPJ { get; set; }
        public decimal CSLLValor { get; set; }
        /// <summary>
        /// CaixaID, SincronizacaoID and MedidaCargaID have no navigation properties in this class,
        /// so the rows they point to must be loaded separately by key.
        /// </summary>
        public long? CaixaID { get; set; }
        /// <summary>
        /// Nullable, so a document with no cancellation recorded keeps null here. This class does
        /// not keep the NotMapped DataCancelamento string in step with this field.
        /// </summary>
        public DateTime? Cancelamento { get; set; }
        public string CancelamentoJustificativa { get; set; }
        public string Chave { get; set; }
        public string ChaveCancelamento { get; set; }
        public string ChaveTemporaria { get; set; }
        public string CodigoNumericoNF { get; set; }
        /// <summary>
        /// ConsumidorFinal and Contigencia are nullable bools, so besides true and false they can
        /// be unset. The two bools after them are not nullable and default to false.
        /// </summary>
        public bool? ConsumidorFinal { get; set; }
        public bool? Contigencia { get; set; }
        public bool ContribuinteICMS { get; set; }
        public bool ContribuinteIPI { get; set; }
        public decimal DescontoCondicional { get; set; }
        public byte? DestinoOperacao { get; set; }
        /// <summary>
        /// Emissao and EntradaSaida are non-nullable, so a document built without setting them
        /// carries DateTime.MinValue. EmissaoContigencia, by contrast, can be null.
        /// </summary>
        public DateTime Emissao { get; set; }
        public DateTime? EmissaoContigencia { get; set; }
        public DateTime EntradaSaida { get; set; }
        public byte? FinalidadeEmissao { get; set; }
        public byte? FormaEmissao { get; set; }
        public string FrenteCaixaNumero { get; set; }
        public decimal ICMSBase { get; set; }
        public decimal ICMSDesonerado { get; set; }
        public decimal ICMSFCPBase { get; set; }
        public decimal ICMSFCPSTBase { get; set; }
        public decimal ICMSFCPSTValor { get; set; }
        public decimal ICMSFCPUFDestino { get; set; }
        public decimal ICMSFCPValor { get; set; }
        public decimal ICMSPartilhaDestinatario { get; set; }
        public decimal ICMSPartilhaRemetente { get; set; }
        public decimal ICMSSTBase { get; set; }
        public decimal ICMSSTValor { get; set; }
        public decimal ICMSValor { get; set; }
        public decimal INSSValor { get; set; }
        public decimal IPIValor { get; set; }
        public decimal IRValor { get; set; }
        public decimal ISSValor { get; set; }
        public decimal ImpostoEstadual { get; set; }
        public decimal ImpostoImportacao { get; set; }
        public decimal ImpostoImportadosFederal { get; set; }
        public decimal ImpostoMunicipal { get; set; }
        public decimal ImpostoNacionalFederal { get; set; }
        public decimal ImpostoTotalImpostos { get; set; }
        public byte? IndFormaPagamento { get; set; }
        /// <summary>
        /// The description text is stored on the document next to its key, so the text stays
        /// available when the key is null or the linked InformacaoAdicional row is not loaded. The
        /// Fisco pair and NaturezaOperacaoDescricao follow the same pattern.
        /// </summary>
        public string InformacaoAdicionalInteresseContribuinteDescricao { get; set; }
        public int? InformacaoAdicionalInteresseContribuinteID { get; set; }
        public string InformacaoAdicionalInteresseFiscoDescricao { get; set; }
        public int? InformacaoAdicionalInteresseFiscoID { get; set; }
        public string LocalDescarregamentoUF { get; set; }
        public int? MedidaCargaID { get; set; }
        public string MensagemRodape { get; set; }
        public byte? Modalidade { get; set; }
        public string Modelo { get; set; }
        public DateTime? MovimentoFiscal { get; set; }
        public long? NF { get; set; }
        public short Natureza { get; set; }
        public string NaturezaOperacaoDescricao { get; set; }
        public long? NaturezaOperacaoID { get; set; }
        /// <summary>
        /// Apart from EmpresaID and EstabelecimentoID, OperacaoID is the only relation key here
        /// that is not nullable, so Entity Framework treats the Operacao relation as required.
        /// Every other relation may be left empty.
        /// </summary>
        public int OperacaoID { get; set; }
        public decimal PISValor { get; set; }
        public decimal? PesoCarga { get; set; }
        public long? PessoaID { get; set; }
        /// <summary>
        /// Stored on the document itself, so the name keeps its text even when the linked Pessoa
        /// row is not loaded.
        /// </summary>
        public string PessoaNome { get; set; }
        public int? PrecoID { get; set; }
        public string Protocolo { get; set; }
        public int? QuantidadeCTe { get; set; }
        public int? QuantidadeNF1 { get; set; }
        public int? QuantidadeNFe { get; set; }
        public string Recibo { get; set; }
        public byte Regime { get; set; }
        public string Senha { get; set; }
        public string Serie { get; set; }
        public long? SincronizacaoID { get; set; }
        public byte SincronizacaoStatus { get; set; }
        public byte SincronizacaoTipo { get; set; }
        /// <summary>
        /// Stored as a byte, which SituacaoNome turns into text. Comparing it with the nested enums
        /// needs a cast; for example, Situacao == (byte)SituacaoEnum.Autorizado tests for 4.
        /// </summary>
        public byte Situacao { get; set; }
        public byte? TipoAtendimento { get; set; }
        public byte TipoEmissao { get; set; }
        public int TipoEmitente { get; set; }
        public byte? TipoImpressao { get; set; }
        public decimal TotalDesconto { get; set; }
        public decimal TotalFrete { get; set; }
        public decimal TotalItens { get; set; }
        public decimal TotalNota { get; set; }
        public decimal TotalOutrasDespesas { get; set; }
        public decimal TotalSeguro { get; set; }
        public decimal TotalTributos { get; set; }
        public byte? TransportadorFretePorConta { get; set; }
        /// <summary>
        /// A second link to Models.dbo.Pessoa besides PessoaID and VendedorID, each with its own
        /// navigation property. The plate, vehicle and other transport strings below are stored on
        /// the header, apart from the DocumentoTransportador child rows.
        /// </summary>
        public long? TransportadorID { get; set; }
        public string TransportadorIdentificacaoBalsa { get; set; }
        public string TransportadorIdentificacaoVagao { get; set; }
        public string TransportadorInformacoes { get; set; }
        public int? TransportadorMunicipioID { get; set; }
        public string TransportadorPlaca { get; set; }
        public string TransportadorRNTC { get; set; }
        public byte? TransportadorTipo { get; set; }
        public string TransportadorVeiculo { get; set; }
        public decimal Troco { get; set; }
        public decimal ValorICMSFCPUFDestino { get; set; }
        public decimal ValorICMSUFDestinatario { get; set; }
        public decimal ValorICMSUFRemetente { get; set; }
        public long? VendedorID { get; set; }
        /// <summary>
        /// Each XML string has a nullable bool partner, where null is a third state besides true
        /// and false. Nothing in this class sets that flag from the string.
        /// </summary>
        public string XMLDocumentoAutorizado { get; set; }
        public bool? XMLDocumentoAutorizadoSituacao { get; set; }
        public string XMLDocumentoCancelado { get; set; }
        public bool? XMLDocumentoCanceladoSituacao { get; set; }

        [ForeignKey("EmpresaID")]
        public virtual Models.dbo.Empresa Empresa { get; set; }
        [ForeignKey("EstabelecimentoID")]
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        [ForeignKey("InformacaoAdicionalInteresseContribuinteID")]
        public virtual InformacaoAdicional InformacaoAdicionalInteresseContribuinte { get; set; }
        [ForeignKey("InformacaoAdicionalInteresseFiscoID")]
        public virtual InformacaoAdicional InformacaoAdicionalInteresseFisco { get; set; }
        [ForeignKey("NaturezaOperacaoID")]
        public virtual NaturezaOperacao NaturezaOperacao { get; set; }
        [ForeignKey("OperacaoID")]
        public virtual Operacao Operacao { get; set; }
        [ForeignKey("PessoaID")]
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        [ForeignKey("PrecoID")]
        public virtual Models.Movimentacao.Preco Preco { get; set; }
        [ForeignKey("TransportadorID")]
        public virtual Models.dbo.Pessoa Transportador { get; set; }
        [ForeignKey("TransportadorMunicipioID")]
        public virtual Models.dbo.Municipio TransportadorMunicipio { get; set; }
        [ForeignKey("VendedorID")]
        public virtual Models.dbo.Pessoa Vendedor { get; set; }
        /// <summary>
        /// Entity Framework fills these from the related child rows. Because they are virtual,
        /// lazy-loading proxies, when enabled, can load each collection on first access instead of
        /// together with the header.
        /// </summary>
        public virtual ICollection<DocumentoDocumentoReferenciado> DocumentoDocumentoReferenciado { get; set; }
        public virtual ICollection<DocumentoFormaPagamento> DocumentoFormaPagamento { get; set; }
        public virtual ICollection<DocumentoInformacaoComplementar> DocumentoInformacaoComplementar { get; set; }
        public virtual ICollection<DocumentoIntegracao> DocumentoIntegracao { get; set; }
        public virtual ICollection<DocumentoItem> DocumentoItem { get; set; }
        public virtual ICollection<DocumentoMDFeLocalCarregamento> DocumentoMDFeLocalCarregamento { get; set; }
        public virtual ICollection<DocumentoMDFeLocalDescarregamento> DocumentoMDFeLocalDescarregamento { get; set; }
        public virtual ICollection<DocumentoMDFeNFe> DocumentoMDFeNFe { get; set; }
        public virtual ICollection<DocumentoMDFeUFPercurso> DocumentoMDFeUFPercurso { get; set; }
        public virtual ICollection<DocumentoMDFeVeiculoTracao> DocumentoMDFeVeiculoTracao { get; set; }
        public virtual ICollection<DocumentoMovimento> DocumentoMovimento { get; set; }
        public virtual ICollection<DocumentoNFS> DocumentoNFS { get; set; }
        public virtual ICollection<DocumentoTransportador> DocumentoTransportador { get; set; }
        public virtual ICollection<DocumentoVolume> DocumentoVolume { get; set; }

        /// <summary>
        /// The NotMapped strings below hold dates and GUIDs as text. Entity Framework ignores them,
        /// so setting one changes neither the stored dates nor any foreign key, and nothing in this
        /// class copies values between them.
        /// </summary>
        [NotMapped]
        public string DataCancelamento { get; set; }
        [NotMapped]
        public string DataEmissao { get; set; }
        [NotMapped]
        public string DataEntradaSaida { get; set; }
        [NotMapped]
        public string EstabelecimentoGUID { get; set; }
        /// <summary>
        /// These NotMapped flags and codes are not columns of Fiscal.Documento. Their values exist
        /// only in memory and come back as false, zero or null after the document is loaded again.
        /// </summary>
        [NotMapped]
        public byte Exigibilidade { get; set; }
        [NotMapped]
        public bool IncetivadorCultural { get; set; }
        [NotMapped]
        public string InformacaoAdicionalInteresseContribuinteGUID { get; set; }
        [NotMapped]
        public string InformacaoAdicionalInteresseFiscoGUID { get; set; }
        [NotMapped]
        public string NaturezaOperacaoGUID { get; set; }
        [NotMapped]
        public byte NaturezaOperacaoNFSE { get; set; }
        [NotMapped]
        public string OperacaoGUID { get; set; }
        [NotMapped]
        public bool OptanteSimplesNacional { get; set; }
        [NotMapped]
        public string OutrasInformacoes { get; set; }
        [NotMapped]
        public string PessoaGUID { get; set; }
        [NotMapped]
        public string PrecoGUID { get; set; }
        [NotMapped]
        public DateTime? Prestacao { get; set; }
        [NotMapped]
        public byte RPSTipo { get; set; }
        [NotMapped]
        public byte RegimeEspecialTributacao { get; set; }
        /// <summary>
        /// Computed on each read: Situacao is cast to int and passed to
        /// GenericEnum&lt;DocumentoDFESituacao&gt;.GetDescription. A Situacao of 5, for example,
        /// yields whatever description that lookup returns for 5.
        /// </summary>
        [NotMapped]
        public string SituacaoNome { get { return GenericEnum<DocumentoDFESituacao>.GetDescription((int)Situacao); } }
        [NotMapped]
        public string TransportadorGUID { get; set; }
        [NotMapped]
        public string VendedorGUID { get; set; }

        public enum SincronizacaoStatusEnum
        {
            /// <summary>
            /// Zero is Pendente, so a byte field left at its default of 0 reads as Pendente when
            /// cast to this enum.
            /// </summary>
            Pendente = 0,
            Sincronizado = 1
        }

        /// <summary>
        /// The DocumentoDFESituacao codes.
        /// </summary>
        public enum SituacaoEnum
        {
            /// <summary>
            /// Numbering starts at 1, so a Situacao left at its default of 0 matches no member.
            /// </summary>
            Pendente = 1,
            Aguardando = 2,
            Processando = 3,
            Autorizado = 4,
            Cancelado = 5,
            Contigencia = 6
        }

        public enum eEmissao
        {
            /// <summary>
            /// Normal is 0, so a zero value cast to this enum reads as Normal.
            /// </summary>
            Normal = 0,
            Terceiros = 1
        }

        public enum eModeloDocumento
        {
            /// <summary>
            /// Each value equals its model number. Modelo is a string, so comparisons need a
            /// conversion; for example, ((int)eModeloDocumento.modelo65).ToString() gives "65".
            /// </summary>
            modelo55 = 55,
            modelo65 = 65
        }

        /// <summary>
        /// Situation codes read by the SQL filters; Digitacao is the pending code of
        /// DocumentoDFESituacao, Rejeitado follows the last of them.
        /// </summary>
        public enum eStatusDocumento
        {
            /// <summary>
            /// Values 1 to 6 match SituacaoEnum member by member. Rejeitado, 7, has no counterpart
            /// there, so casting it across gives a SituacaoEnum value with no name.
            /// </summary>
            Digitacao = 1,
            Aguardando = 2,
            Processando = 3,
            Autorizado = 4,
            Cancelado = 5,
            Contigencia = 6,
            Rejeitado = 7
        }
    }
}
