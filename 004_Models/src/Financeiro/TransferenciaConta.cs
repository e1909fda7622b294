/*
 * Entity Framework entity for Financeiro.TransferenciaConta that records a Valor on a Data between
 * an origin and a destination ContaFinanceira, each side also tied to an Estabelecimento and
 * optionally a Caixa. Next to the origin and destination IDs the row stores Nome text columns, so
 * the names are kept as saved rather than looked up. Situacao and Natureza are bytes whose
 * descriptions come from GenericEnum. Cancellation, sync and bank-reconciliation fields sit on the
 * same row, and several NotMapped strings carry values only in memory.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Financeiro;
using Enumerador.Seguranca;
using Models.dbo;
using Models.Movimentacao;
using Models.Seguranca;

namespace Models.Financeiro
{
    [TrackChanges("Transferência entre Conta", "Financeiro/TransferenciaConta")]
    [Table("Financeiro.TransferenciaConta")]
    public class TransferenciaConta
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [SkipTracking(false)]
        public long EstabelecimentoOrigemID { get; set; }
        /// <summary>
        /// EstabelecimentoOrigemNome has no NotMapped, so it is a persisted column; nothing in this
        /// class keeps it in step with the EstabelecimentoOrigem navigation.
        /// </summary>
        [Display(Description = "Estabelecimento Origem")]
        public string EstabelecimentoOrigemNome { get; set; }
        [SkipTracking(false)]
        public long EstabelecimentoDestinoID { get; set; }
        [Display(Description = "Estabelecimento Destino")]
        public string EstabelecimentoDestinoNome { get; set; }
        /// <summary>
        /// ContaFinanceiraOrigemID and ContaFinanceiraDestinoID are int keys, unlike the long
        /// Estabelecimento keys; each is bound to its navigation by a ForeignKey attribute further
        /// down.
        /// </summary>
        [SkipTracking(false)]
        [Required]
        public int ContaFinanceiraOrigemID { get; set; }
        [SkipTracking(false)]
        [Required]
        public int ContaFinanceiraDestinoID { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Data)]
        [Required]
        public DateTime Data { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Decimal)]
        public decimal Valor { get; set; }
        [Display(Description = "Conta Financeira Origem")]
        public string ContaFinanceiraOrigemNome { get; set; }
        [Display(Description = "Conta Financeira Destino")]
        public string ContaFinanceiraDestinoNome { get; set; }
        /// <summary>
        /// UsuarioCriarID, UsuarioAutorizadoID and CanceladoUsuarioID are string keys, each bound
        /// to its own Usuario navigation below.
        /// </summary>
        [SkipTracking(false)]
        public string UsuarioCriarID { get; set; }
        [SkipTracking(false)]
        public string UsuarioAutorizadoID { get; set; }
        [Display(Description = "Observação")]
        public string Observacao { get; set; }
        [Display(Description = "Situação")]
        [SkipTracking(AuditoriaCampoTipo.Enum, typeof(TransferenciaContaSituacao))]
        public byte Situacao { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Enum, typeof(TransferenciaContaNatureza))]
        public byte Natureza { get; set; }
        /// <summary>
        /// CaixaID, CaixaOrigemID and CaixaDestinoID are nullable, so a transfer can be saved with
        /// any or none of them set.
        /// </summary>
        [SkipTracking(false)]
        public long? CaixaID { get; set; }
        public long? CaixaOrigemID { get; set; }
        public long? CaixaDestinoID { get; set; }

        [SkipTracking(false)]
        public byte SincronizacaoStatus { get; set; }
        [SkipTracking(false)]
        public byte SincronizacaoTipo { get; set; }
        /// <summary>
        /// Nullable, so the row can be saved without a cancellation date.
        /// </summary>
        [SkipTracking(false)]
        public DateTime? CanceladoData { get; set; }
        [SkipTracking(false)]
        public string CanceladoUsuarioID { get; set; }
        [SkipTracking(false)]
        public string CanceladoMotivo { get; set; }
        [SkipTracking(false)]
        public byte ConciliacaoBancaria { get; set; }
        public virtual Empresa Empresa { get; set; }
        /// <summary>
        /// This class holds two navigations each to Estabelecimento and ContaFinanceira and three
        /// each to Usuario and Caixa, so ForeignKey names the ID column that each navigation uses.
        /// </summary>
        [ForeignKey("EstabelecimentoOrigemID")]
        public virtual Estabelecimento EstabelecimentoOrigem { get; set; }
        [ForeignKey("EstabelecimentoDestinoID")]
        public virtual Estabelecimento EstabelecimentoDestino { get; set; }
        [ForeignKey("ContaFinanceiraOrigemID")]
        public virtual ContaFinanceira ContaFinanceiraOrigem { get; set; }
        [ForeignKey("ContaFinanceiraDestinoID")]
        public virtual ContaFinanceira ContaFinanceiraDestino { get; set; }
        [ForeignKey("UsuarioAutorizadoID")]
        public virtual Usuario UsuarioAutorizado { get; set; }
        [ForeignKey("UsuarioCriarID")]
        public virtual Usuario UsuarioCriar { get; set; }
        [ForeignKey("CanceladoUsuarioID")]
        public virtual Usuario CanceladoUsuario { get; set; }

        /// <summary>
        /// Caixa has no ForeignKey attribute, unlike CaixaOrigem and CaixaDestino, so Entity
        /// Framework pairs it with a key by its own naming conventions.
        /// </summary>
        public virtual Caixa Caixa { get; set; }
        [ForeignKey("CaixaOrigemID")]
        public virtual Caixa CaixaOrigem { get; set; }
        [ForeignKey("CaixaDestinoID")]
        public virtual Caixa CaixaDestino { get; set; }

        [NotMapped]
        public string SituacaoNome
        {
            // SituacaoNome and NaturezaNome are worked out on each read from their bytes through
            // GenericEnum, using the same enum types named on those bytes' SkipTracking
            // attributes.
            get { return GenericEnum<TransferenciaContaSituacao>.GetDescription(Situacao); }
        }

        [NotMapped]
        public string NaturezaNome
        {
            get { return GenericEnum<TransferenciaContaNatureza>.GetDescription(Natureza); }
        }

        /// <summary>
        /// ContaFinanceiraOrigemGUID through Hora are NotMapped: they are set and read in memory
        /// only, and are never saved or loaded with the row.
        /// </summary>
        [NotMapped]
        public string ContaFinanceiraOrigemGUID { get; set; }

        [NotMapped]
        public string ContaFinanceiraDestinoGUID { get; set; }

        [NotMapped]
        public byte FrenteCaixaTipo { get; set; }

        [NotMapped]
        public string DataParaApi { get; set; }

        [NotMapped]
        public string CaixaGUID { get; set; }

        [NotMapped]
        public string Hora { get; set; }
    }
}
