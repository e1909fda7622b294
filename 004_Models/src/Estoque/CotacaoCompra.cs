/*
 * Maps one row of table Estoque.CotacaoCompra through Entity Framework, the header that owns the
 * CotacaoCompraItem and CotacaoCompraFornecedor collections. It links to an Empresa, an
 * Estabelecimento, a Setor and three Pessoa rows (responsible, Solicitante and an optional
 * Aprovado), and keeps a code, a type, a validity date, a state and two cost totals. TrackChanges
 * on the class and SkipTracking on most fields tag them with AuditoriaCampoTipo values and enum
 * types, and Display descriptions label some of them. SituacaoNome and TipoNome turn the byte
 * codes into text on each read, and the NotMapped fields are kept on the object only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Seguranca;
using Enumerador.Estoque;
using Models.dbo;

namespace Models.Estoque
{
    [TrackChanges("Cotação de Compra", "Estoque/CotacaoCompra")]
    [Table("Estoque.CotacaoCompra")]
    public class CotacaoCompra
    {
        /// <summary>
        /// Both collections start as empty HashSets, so items and Pessoa links can be added to a
        /// new instance without a null check.
        /// </summary>
        public CotacaoCompra()
        {
            this.CotacaoCompraItem = new HashSet<CotacaoCompraItem>();
            this.CotacaoCompraFornecedor = new HashSet<CotacaoCompraFornecedor>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [SkipTracking(false)]
        public long EstabelecimentoID { get; set; }

        [Display(Description = "Nº")]
        public string Codigo { get; set; }

        [SkipTracking(false)]
        public long ResponsavelID { get; set; }

        [SkipTracking(false)]
        public long SetorID { get; set; }

        /// <summary>
        /// Passes CotacaoCompraTipo, the same enum that TipoNome uses to describe this byte.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Descricao, typeof(CotacaoCompraTipo))]
        public byte Tipo { get; set; }

        /// <summary>
        /// Non-nullable, so a new object holds DateTime.MinValue until it is set.
        /// </summary>
        [Display(Description = "Validade")]
        [SkipTracking(AuditoriaCampoTipo.Data)]
        public DateTime Validade { get; set; }

        [Display(Description = "Observação")]
        public string Observacao { get; set; }

        [Display(Description = "Situação")]
        [SkipTracking(AuditoriaCampoTipo.Descricao, typeof(CotacaoCompraSituacao))]
        public byte Situacao { get; set; }

        [SkipTracking(false)]
        public long SolicitanteID { get; set; }

        [SkipTracking(false)]
        public long? AprovadoID { get; set; }

        /// <summary>
        /// Both totals are stored values; this class does not compute them from CotacaoCompraItem.
        /// </summary>
        [Display(Description = "Total Custo Atual")]
        [SkipTracking(AuditoriaCampoTipo.Numeros)]
        public decimal TotalCustoAtual { get; set; }

        [Display(Description = "Total Custo Ideal")]
        [SkipTracking(AuditoriaCampoTipo.Numeros)]
        public decimal TotalCustoIdeal { get; set; }


        public virtual Setor Setor { get; set; }

        public virtual Empresa Empresa { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// There is no PessoaID property, so the attribute names ResponsavelID as the key for this
        /// navigation.
        /// </summary>
        [ForeignKey("ResponsavelID")]
        public virtual Pessoa Pessoa { get; set; }

        /// <summary>
        /// Solicitante and Aprovado pair with SolicitanteID and AprovadoID by name; AprovadoID is
        /// nullable, so Aprovado may be null.
        /// </summary>
        public virtual Pessoa Solicitante { get; set; }

        public virtual Pessoa Aprovado { get; set; }

        public virtual ICollection<CotacaoCompraItem> CotacaoCompraItem { get; set; }

        public virtual ICollection<CotacaoCompraFornecedor> CotacaoCompraFornecedor { get; set; }

        [NotMapped]
        public string SituacaoNome
        {
            // Description of Situacao from GenericEnum over CotacaoCompraSituacao, recomputed on
            // each read.
            get { return Enumerador.GenericEnum<CotacaoCompraSituacao>.GetDescription(Situacao); }
        }
        [NotMapped]
        public string TipoNome
        {
            get { return Enumerador.GenericEnum<CotacaoCompraTipo>.GetDescription(Tipo); }
        }

        /// <summary>
        /// These three NotMapped members live only on the object and are never written to the
        /// table.
        /// </summary>
        [NotMapped]
        public bool Finalizar { get; set; }

        [NotMapped]
        public string FornecedorGUID { get; set; }

        [NotMapped]
        public string FormaPagamento { get; set; }
    }
}
