/*
 * Holds the settings of one Publicacao for an Empresa as a row of the table named
 * Delivery.Publicacao: display texts, a Segmento byte and an Atendimento byte, on/off options for
 * what is shown and which client fields are required, accepted payment kinds, and order limits.
 * Most settings carry a Display description and an AuditoriaCampoTipo kind on SkipTracking.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Seguranca;

namespace Models.Delivery
{
    [TrackChanges("Publicação", "Delivery/Publicacao")]
    [Table("Delivery.Publicacao")]
    public class Publicacao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [SkipTracking]
        public string Logo { get; set; }
        /// <summary>
        /// Nome has no attributes, while Descricao and NomeSite get Display descriptions; none of
        /// the three declares a length limit here.
        /// </summary>
        public string Nome { get; set; }
        [Display(Description = "Descrição")]
        public string Descricao { get; set; }
        [Display(Description = "Nome Site")]
        public string NomeSite { get; set; }
        /// <summary>
        /// Segmento is a byte with bare SkipTracking and no enum type named, unlike Atendimento
        /// below.
        /// </summary>
        [SkipTracking]
        public byte Segmento { get; set; }
        /// <summary>
        /// Atendimento is also a byte, but its SkipTracking gets the Enum kind plus
        /// typeof(PublicacaoAtendimento); this line spells AuditoriaCampoTipo with its full
        /// namespace, while the lines after it use the short name through the using directive.
        /// </summary>
        [Display(Description = "Atendimento"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Enum, typeof(Enumerador.Delivery.PublicacaoAtendimento))]
        public byte Atendimento { get; set; }
        [Display(Description = "Agendar para entrega"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool AgendarParaEntrega { get; set; }
        [Display(Description = "Exibir Categorias"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool ExibirCategorias { get; set; }
        [Display(Description = "Exibir Imagem Categoria"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool ExibirImagemCategoria { get; set; }
        [Display(Description = "Exibir Imagem Produto"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool ExibirImagemProduto { get; set; }
        [Display(Description = "Exibir Imagem Produto ao Clicar"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool ExibirImagemProdutoAoClicar { get; set; }
        /// <summary>
        /// The Cliente flags are independent bools, so any mix can be stored, e.g.
        /// ClienteExigirCPFCNPJ true with ClienteExigirLogin false.
        /// </summary>
        [Display(Description = "Cliente - Exigir- Login"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool ClienteExigirLogin { get; set; }
        [Display(Description = "Cliente - Exigir Telefone/Celular"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool ClienteExigirTelefoneCelular { get; set; }
        [Display(Description = "Cliente - Exigir CPF/CNPJ"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool ClienteExigirCPFCNPJ { get; set; }
        [Display(Description = "Cliente - Exigir Campo CEP"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool ClienteExigirCampoCEP { get; set; }
        [Display(Description = "Cliente - Exigir Campo Bairro"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool ClienteExigirCampoBairro { get; set; }
        [Display(Description = "Cliente - Exigir Campo Número"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool ClienteExigirCampoNumero { get; set; }
        /// <summary>
        /// The four payment flags are separate bools too, and all of them can be false at once
        /// since nothing here requires at least one.
        /// </summary>
        [Display(Description = "Forma Pagamento - Dinheiro"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool FormaPagamentoDinheiro { get; set; }
        [Display(Description = "Forma Pagamento - Cartão Crédito"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool FormaPagamentoCartaoCredito { get; set; }
        [Display(Description = "Forma Pagamento - Cartão Débito"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool FormaPagamentoCartaoDebito { get; set; }
        [Display(Description = "Forma Pagamento - Ticket"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool FormaPagamentoTicket { get; set; }
        /// <summary>
        /// ValorMinimoParaPedido is a non-nullable decimal, so an unset minimum reads as 0 rather
        /// than null.
        /// </summary>
        [Display(Description = "Valor Minimo Para Pedido"), SkipTracking(AuditoriaCampoTipo.Valor)]
        public decimal ValorMinimoParaPedido { get; set; }
        /// <summary>
        /// MinimoHorasParaAgendamento is int?, so null and 0 are distinct; it carries the Valor
        /// kind like the decimal above, not the Hora kind.
        /// </summary>
        [Display(Description = "Minimo de horas para agendar"), SkipTracking(AuditoriaCampoTipo.Valor)]
        public int? MinimoHorasParaAgendamento { get; set; }

        public virtual dbo.Empresa Empresa { get; set; }
    }
}
