/*
 * Maps one row of table Estoque.PedidoCompra through Entity Framework, the header that owns its
 * PedidoCompraItem rows. It links to an Empresa, an Estabelecimento, a Setor and three Pessoa rows
 * (the Pessoa itself, a Solicitante and an optional Aprovado), with an optional link by value to a
 * CotacaoCompra. It keeps an issue date, a state, and the stored SubTotal, Desconto, Acrescimo and
 * Total, with TrackChanges and SkipTracking tags like CotacaoCompra. SituacaoNome describes the
 * state on each read, and Autorizar lives only on the object.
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
    [TrackChanges("Pedido de Compra", "Estoque/PedidoCompra")]
    [Table("Estoque.PedidoCompra")]
    public class PedidoCompra
    {
        /// <summary>
        /// Starts with an empty HashSet so items can be added to a new order without a null check.
        /// </summary>
        public PedidoCompra()
        {
            this.PedidoCompraItem = new HashSet<PedidoCompraItem>();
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
        public long PessoaID { get; set; }

        [SkipTracking(false)]
        public long SetorID { get; set; }

        [Display(Description = "Emissão")]
        [SkipTracking(AuditoriaCampoTipo.Data)]
        public DateTime Emissao { get; set; }

        [Display(Description = "Observação")]
        public string Observacao { get; set; }

        [Display(Description = "Situação")]
        [SkipTracking(AuditoriaCampoTipo.Descricao, typeof(PedidoCompraSituacao))]
        public byte Situacao { get; set; }

        [SkipTracking(false)]
        public long SolicitanteID { get; set; }

        [SkipTracking(false)]
        public long? AprovadoID { get; set; }

        /// <summary>
        /// The four money values are stored as given; this class does not derive Total from the
        /// others or from the items.
        /// </summary>
        [Display(Description = "Sub-Total")]
        [SkipTracking(AuditoriaCampoTipo.Numeros)]
        public decimal SubTotal { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Numeros)]
        public decimal Desconto { get; set; }

        [Display(Description = "Acréscimo")]
        [SkipTracking(AuditoriaCampoTipo.Numeros)]
        public decimal Acrescimo { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Numeros)]
        public decimal Total { get; set; }

        /// <summary>
        /// A nullable value with no navigation, so an order may carry no CotacaoCompra at all.
        /// </summary>
        [SkipTracking(false)]
        public long? CotacaoCompraID { get; set; }

        public virtual Setor Setor { get; set; }

        public virtual Empresa Empresa { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// Pairs with PessoaID by name, unlike CotacaoCompra, which keys its Pessoa through
        /// ResponsavelID.
        /// </summary>
        public virtual Pessoa Pessoa { get; set; }

        public virtual Pessoa Solicitante { get; set; }

        public virtual Pessoa Aprovado { get; set; }

        public virtual ICollection<PedidoCompraItem> PedidoCompraItem { get; set; }

        [NotMapped]
        public string SituacaoNome
        {
            // Recomputed on each read through GenericEnum over PedidoCompraSituacao; not stored.
            get { return Enumerador.GenericEnum<PedidoCompraSituacao>.GetDescription(Situacao); }
        }

        /// <summary>
        /// NotMapped, so it is never saved.
        /// </summary>
        [NotMapped]
        public bool Autorizar { get; set; }

    }
}
