/*
 * Stock transfer header that moves goods from an origin establishment and sector to a destination
 * pair, marked for TrackChanges under its label and path. It records a requester, an optional
 * authorizer, a deliverer and a receiver as Pessoa references. The requester and authorizer names
 * are also stored as text. Its lines live in the TransferenciaEstoqueItem collection, which the
 * constructor sets to an empty HashSet so items can be added to a new transfer without a null
 * check. SituacaoNome reads the stored byte as a TransferenciaEstoqueSituacao description.
 */
namespace Models.Estoque
{
    using Enumerador;
    using Enumerador.Seguranca;
    using System;

    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using Models.Movimentacao;
    using Models.dbo;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations.Schema;
    using Enumerador.Movimentacao;
    using Enumerador.Geral;
    using Enumerador.Estoque;

    [TrackChanges("Transferencia de Estoque", "Estoque/TransferenciaEstoque")]
    [Table("Estoque.TransferenciaEstoque")]
    public class TransferenciaEstoque
    {
        public TransferenciaEstoque()
        {
            TransferenciaEstoqueItem = new HashSet<TransferenciaEstoqueItem>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        /// <summary>
        /// Origin and destination share the Estabelecimento and Setor types, so each foreign key is
        /// matched to its navigation by name: EstabelecimentoOrigemID to EstabelecimentoOrigem,
        /// SetorDestinoID to SetorDestino, and so on.
        /// </summary>
        [SkipTracking]
        public long EstabelecimentoOrigemID { get; set; }
        [SkipTracking]
        public long EstabelecimentoDestinoID { get; set; }
        [SkipTracking]
        public long SetorOrigemID { get; set; }
        [SkipTracking]
        public long SetorDestinoID { get; set; }
        [Display(Description = "Solicitação")]
        [SkipTracking(AuditoriaCampoTipo.DataHora)]
        public DateTime Solicitacao { get; set; }
        [Display(Description = "Previsão Entrega")]
        [SkipTracking(AuditoriaCampoTipo.DataHora)]
        public DateTime PrevisaoEntrega { get; set; }
        /// <summary>
        /// Nullable, unlike Solicitacao and PrevisaoEntrega, so a transfer can exist with no
        /// conclusion time.
        /// </summary>
        [Display(Description = "Conclusão")]
        [SkipTracking(AuditoriaCampoTipo.DataHora)]
        public DateTime? Conclusao { get; set; }
        [SkipTracking]
        public long PessoaID { get; set; }
        [Display(Description = "Solicitante")]
        public string PessoaNome { get; set; }
        [SkipTracking]
        public long? AutorizadorID { get; set; }
        [Display(Description = "Autorizador")]
        public string AutorizadorNome { get; set; }
        [Display(Description = "Observação")]
        public string Observacao { get; set; }
        [Display(Description = "Situação")]
        [SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(TransferenciaEstoqueSituacao))]
        public byte Situacao { get; set; }
        /// <summary>
        /// The deliverer, the receiver and their times are all nullable, so each can stay empty
        /// independently of the others.
        /// </summary>
        [SkipTracking]
        public long? EntregadorID { get; set; }
        [SkipTracking]
        public DateTime? DataHoraEntrega { get; set; }
        [SkipTracking]
        public long? RecebeuID { get; set; }
        [SkipTracking]
        public DateTime? DataHoraRecebeu { get; set; }
        [SkipTracking]
        public int? PrecoID { get; set; }
        [Display(Description = "Código")]
        public string Codigo { get; set; }
        [SkipTracking]
        public bool Importado { get; set; }
        /// <summary>
        /// Only the ID is kept; no navigation property in this class uses it.
        /// </summary>
        [SkipTracking]
        public long? TransferenciaEstoqueOrigemID { get; set; }

        public virtual Models.dbo.Estabelecimento EstabelecimentoOrigem { get; set; }
        public virtual Models.dbo.Estabelecimento EstabelecimentoDestino { get; set; }
        public virtual Setor SetorOrigem { get; set; }
        public virtual Setor SetorDestino { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        public virtual Models.dbo.Pessoa Autorizador { get; set; }
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Pessoa Entregador { get; set; }
        public virtual Models.dbo.Pessoa Recebeu { get; set; }
        public virtual ICollection<TransferenciaEstoqueItem> TransferenciaEstoqueItem { get; set; }

        [NotMapped]
        public string SituacaoNome
        {
            get
            {
                return GenericEnum<TransferenciaEstoqueSituacao>.GetDescription(this.Situacao);
            }
        }

        /// <summary>
        /// Unmapped text fields that this class never fills; they are not derived from Solicitacao
        /// or PrevisaoEntrega here.
        /// </summary>
        [NotMapped]
        public string SolicitacaoHora { get; set; }

        [NotMapped]
        public string PrevisaoEntregaHora { get; set; }
    }
}
