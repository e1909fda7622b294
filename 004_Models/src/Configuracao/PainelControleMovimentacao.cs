/*
 * Maps Configuracao.PainelControleMovimentacao: one row of settings per control panel, sharing the
 * panel's ID as both primary key and foreign key. Most members are flat columns: flags, byte
 * codes, counts, text lists and optional keys to other tables. Some keys get a navigation through
 * an explicit ForeignKey attribute, while others stay bare numbers. The NotMapped strings at the
 * end carry the GUIDs, codes and names of related rows beside those keys and are never saved.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Fiscal;
using Models.Estoque;

namespace Models.Configuracao
{
    /// <summary>
    /// One-to-one extension of PainelControle with the sales, till, purchase and order settings,
    /// keyed by the panel's ID.
    /// </summary>
    [Table("Configuracao.PainelControleMovimentacao")]
    public class PainelControleMovimentacao
    {
        /// <summary>
        /// The database does not generate this key. The caller must set it to the ID of the
        /// PainelControle row it extends, because the same value is the foreign key further down;
        /// inserting without setting it sends 0.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        /// <summary>
        /// Nullable flags such as this one have three states, with null meaning no choice is
        /// stored; plain bool columns have no such state and are false on a new object.
        /// </summary>
        public bool? AtualizarCustoProdutoProducao { get; set; }
        public bool AtualizarPreco { get; set; }
        /// <summary>
        /// AtualizarPreco comes with one flag per weekday, from Domingo to Sabado, plus a file
        /// name, an optional price ID and a user list; the seven day flags are independent columns.
        /// </summary>
        public bool AtualizarPrecoDomingo { get; set; }
        public string AtualizarPrecoNomeArquivo { get; set; }
        /// <summary>
        /// AtualizarPrecoPrecoID has no navigation, so only the number is kept.
        /// </summary>
        public int? AtualizarPrecoPrecoID { get; set; }
        public bool AtualizarPrecoQuartaFeira { get; set; }
        public bool AtualizarPrecoQuintaFeira { get; set; }
        public bool AtualizarPrecoSabado { get; set; }
        public bool AtualizarPrecoSegundaFeira { get; set; }
        public bool AtualizarPrecoSextaFeira { get; set; }
        public bool AtualizarPrecoTercaFeira { get; set; }
        /// <summary>
        /// User lists here and in the Notificar groups are single strings, and this class neither
        /// splits them nor fixes their separator.
        /// </summary>
        public string AtualizarPrecoUsuarios { get; set; }
        public bool? CaixaCriarSuprimentoDoSaldoInicialEmDinheiro { get; set; }
        public bool? CaixaDaBaixaCartao { get; set; }
        public bool CaixaDaBaixaCarteiraDigital { get; set; }
        public bool? CaixaEstornarPagamentoOutroCaixa { get; set; }
        public bool CaixaEstornarVendasConferencia { get; set; }
        public bool CaixaFechamentoManual { get; set; }
        public bool CaixaFechamentoNaoImprimirConferencia { get; set; }
        public bool CaixaMostrarTotaisCaixa { get; set; }
        public bool CaixaMostrarTotaisTEF { get; set; }
        public bool CaixaMostrarValoresFechamentoCaixa { get; set; }
        /// <summary>
        /// CaixaOperacaoID is an optional int and feeds the CaixaOperacao navigation; null leaves
        /// that navigation empty.
        /// </summary>
        public int? CaixaOperacaoID { get; set; }
        public bool? CaixaPermitirRecalcular { get; set; }
        public bool CaixaSincronizacaoAutomatica { get; set; }
        public string CaixaSincronizacaoRabbit { get; set; }
        public byte CaixaSincronizacaoRabbitPor { get; set; }
        public bool? CaixaSolicitarCPF { get; set; }
        /// <summary>
        /// A non-nullable decimal, so it reads 0 when never set.
        /// </summary>
        public decimal CaixaValorMinimoDocumento { get; set; }
        public bool CaixaWebSoDaBaixaEmDinheiro { get; set; }
        public bool? CallCenterCancelarPedido { get; set; }
        public bool CallCenterDeliverySelecionarLoja { get; set; }
        public bool? CallCenterEditarPedido { get; set; }
        public byte CallCenterFormaEnvio { get; set; }
        public bool CallCenterImprimir { get; set; }
        public bool CallCenterMostrarEstoque { get; set; }
        /// <summary>
        /// The CasaDecimalQde settings and TabelaPrecoCasaDecimalQde are bytes, so each holds 0 to
        /// 255, and no narrower range is checked here.
        /// </summary>
        public byte CasaDecimalQdeAcertoAjuste { get; set; }
        public byte CasaDecimalQdeBalanco { get; set; }
        public byte CasaDecimalQdeColetagem { get; set; }
        public byte CasaDecimalQdeEncomenda { get; set; }
        public byte CasaDecimalQdeProdutoComposicao { get; set; }
        public string CasaDecimalQdeProdutoCusto { get; set; }
        public byte CasaDecimalQdeTransferenciaEstoque { get; set; }
        public byte CasaDecimalQdeVenda { get; set; }
        public bool ColetagemLeitorCodigoBarras { get; set; }
        public bool ComandaMesaTaxaServico { get; set; }
        /// <summary>
        /// Optional key: null leaves the ComandaMesaTaxaServicoProduto navigation empty.
        /// </summary>
        public long? ComandaMesaTaxaServicoProdutoID { get; set; }
        /// <summary>
        /// Like several other keys in this class (supplier, plan, result centers, e-mail models,
        /// service-order settings), this ID has no navigation property. Only the number is stored,
        /// and its name travels in the NotMapped fields below.
        /// </summary>
        public long? CompraCentroResultadoID { get; set; }
        /// <summary>
        /// CompraDiasEmissao and CompraDiasVencimento each pair a nullable flag with a nullable
        /// short day count; the halves are separate columns, and nothing in this class ties one to
        /// the other.
        /// </summary>
        public bool? CompraDiasEmissao { get; set; }
        public short? CompraDiasEmissaoDias { get; set; }
        public bool? CompraDiasVencimento { get; set; }
        public short? CompraDiasVencimentoDias { get; set; }
        public long? CompraFornecedorPadraoID { get; set; }
        public bool? CompraNaoSalvarHistorico { get; set; }
        public bool? CompraNaoUtilizarPlanoContaDefault { get; set; }
        public bool CompraPedidoCompra { get; set; }
        public bool CompraPedidoCompraValidaItens { get; set; }
        public long? CompraPlanoContaID { get; set; }
        public bool CompraValidarProdutoCodigoFornecedorXML { get; set; }
        public bool CompraValidarUnidadeMedidaNoXML { get; set; }
        public long? CotacaoCompraModeloEmailID { get; set; }
        public bool CriarSolicitacaoCompraProdutoSemEstoque { get; set; }
        public bool? CriarSolicitacaoCompraProdutoSemEstoqueUtilizarOpcaoEstoqueMinimo { get; set; }
        public bool? CustoPorEstabelecimento { get; set; }
        public bool EncomendaBairroPorEstabelecimento { get; set; }
        public bool EncomendaExibirSenhaImpressao { get; set; }
        public bool EncomendaImportarEmAberto { get; set; }
        public bool EncomendaIniciarEmProducao { get; set; }
        public long? EncomendaMarketPlaceFormaPagamentoDefaultID { get; set; }
        public long? EncomendaMarketPlaceProdutoDefaultID { get; set; }
        public bool EncomendaMarketPlaceProdutoFrete { get; set; }
        public long? EncomendaMarketPlaceProdutoFreteID { get; set; }
        public long? EncomendaModeloEmailID { get; set; }
        public bool EncomendaNaoImprimirEmProducaoExclusao { get; set; }
        public bool EncomendaPorDistancia { get; set; }
        public bool EncomendaSeguirStatus { get; set; }
        public bool EncomendaSequencialDiario { get; set; }
        public long? EncomendaVendedorDefaultID { get; set; }
        public bool? EstoquePortalFornecedorEnviarNotificacao { get; set; }
        public string EstoquePortalFornecedorEnviarNotificacaoNumeros { get; set; }
        /// <summary>
        /// EstoqueTipo, EtiquetaProduto, ImpressaoTermicaProducao, CallCenterFormaEnvio and the
        /// other byte settings are codes whose values this class doesn't define.
        /// </summary>
        public byte EstoqueTipo { get; set; }
        public bool? EstornarVendaComCaixaFechado { get; set; }
        public byte EtiquetaProduto { get; set; }
        public bool FecharEncomendaDoPdvNaWeb { get; set; }
        public bool GerenciadorFila { get; set; }
        public bool ImpressaoProducaoSeparado { get; set; }
        public byte ImpressaoTermicaProducao { get; set; }
        /// <summary>
        /// IntegrarSistemaComIPOSWeb heads a group of nullable flags and byte codes plus a text
        /// setting; a null in any of them is distinct from false or 0.
        /// </summary>
        public bool? IntegrarSistemaComIPOSWeb { get; set; }
        public byte? IntegrarSistemaComIPOSWebCallCenterTipo { get; set; }
        public bool? IntegrarSistemaComIPOSWebEncomenda { get; set; }
        public bool? IntegrarSistemaComIPOSWebOrcamento { get; set; }
        public string IntegrarSistemaComIPOSWebRabbit { get; set; }
        public byte? IntegrarSistemaComIPOSWebTipo { get; set; }
        public bool? IntegrarSistemaComIPOSWebVenda { get; set; }
        /// <summary>
        /// Each of the three Notificar groups repeats one shape: a plain flag, a nullable PorAlerta
        /// flag with its user list, and two e-mail strings. The Solicitacao group also has a
        /// nullable day count.
        /// </summary>
        public bool NotificarProdutoSemEstoque { get; set; }
        public bool? NotificarProdutoSemEstoquePorAlerta { get; set; }
        public string NotificarProdutoSemEstoquePorAlertaUsuarios { get; set; }
        public string NotificarProdutoSemEstoquePorEmail { get; set; }
        public string NotificarProdutoSemEstoquePorEmailEmails { get; set; }
        public bool NotificarSolicitacaoCompra { get; set; }
        public short? NotificarSolicitacaoCompraDiasAposCriacao { get; set; }
        public bool? NotificarSolicitacaoCompraPorAlerta { get; set; }
        public string NotificarSolicitacaoCompraPorAlertaUsuarios { get; set; }
        public string NotificarSolicitacaoCompraPorEmail { get; set; }
        public string NotificarSolicitacaoCompraPorEmailEmails { get; set; }
        public bool NotificarVendaAberta { get; set; }
        public bool? NotificarVendaAbertaPorAlerta { get; set; }
        public string NotificarVendaAbertaPorAlertaUsuarios { get; set; }
        public string NotificarVendaAbertaPorEmail { get; set; }
        public string NotificarVendaAbertaPorEmailEmails { get; set; }
        public long? OrcamentoModeloEmailID { get; set; }
        public bool OrcamentoSequencialDiario { get; set; }
        public int? OrdemServicoComissaoID { get; set; }
        public long? OrdemServicoFluxoTrabalhoID { get; set; }
        public bool OrdemServicoIntegrarCRM { get; set; }
        public byte OrdemServicoKanbanProcesso { get; set; }
        public long? OrdemServicoModeloEmailID { get; set; }
        public bool OrdemServicoObrigrarMinimoUmObjeto { get; set; }
        public int? OrdemServicoPrecoID { get; set; }
        public long? OrdemServicoProcessoID { get; set; }
        public bool OrdemServicoSequencialDiario { get; set; }
        public long? PedidoCompraModeloEmailID { get; set; }
        public bool PedirMotivoMovimentoCancelar { get; set; }
        public bool PedirMotivoMovimentoEstorno { get; set; }
        public bool ProducaoExibirCodigoProduto { get; set; }
        public byte TabelaPrecoCasaDecimalQde { get; set; }
        /// <summary>
        /// Every TransferenciaEstoque setting is a nullable flag, so each can be true, false or
        /// unset.
        /// </summary>
        public bool? TransferenciaEstoqueBaixaEstoqueNaAutorizacao { get; set; }
        public bool? TransferenciaEstoqueEstoqueVirtual { get; set; }
        public bool? TransferenciaEstoqueExibirPreco { get; set; }
        public bool? TransferenciaEstoqueGerarPendencias { get; set; }
        public bool? TransferenciaEstoqueObrigarTabelaPreco { get; set; }
        public bool? TransferenciaEstoqueZero { get; set; }
        public bool TrocaDevolucaoMudarFormaPagamento { get; set; }
        public byte? TrocaDevolucaoValorPor { get; set; }
        public long? VendaCentroResultadoID { get; set; }
        public long? VendaClientePadraoID { get; set; }
        public bool VendaComEstoqueNegativo { get; set; }
        public bool VendaEditarVendedor { get; set; }
        public bool VendaEmissaoFechamento { get; set; }
        public bool VendaExibirSenhaImpressao { get; set; }
        public long? VendaModeloEmailID { get; set; }
        public bool VendaNaoImprimirTEF { get; set; }
        public bool? VendaNaoSalvarHistorico { get; set; }
        public long? VendaNaturezaOperacaoID { get; set; }
        /// <summary>
        /// Nullable decimal: null means no value is set, which is distinct from 0.
        /// </summary>
        public decimal? VendaPDVBloquearValorAcima { get; set; }
        public bool VendaPedirVendedor { get; set; }
        public bool VendaPerguntarImprimirContaAssinada { get; set; }
        public long? VendaPlanoContaID { get; set; }
        public int? VendaPrecoID { get; set; }
        public bool VendaProdutoComPrecoZero { get; set; }
        public bool VendaSequencialDiario { get; set; }
        public long? VendaSetorPadraoID { get; set; }
        public bool VendaValidarPagamentoComTotalEmAberto { get; set; }
        public bool VersaoMobile { get; set; }

        /// <summary>
        /// Each ForeignKey attribute names the scalar column that holds this navigation's key, so
        /// the pairing is fixed explicitly rather than by naming convention.
        /// </summary>
        [ForeignKey("CaixaOperacaoID")]
        public virtual Operacao CaixaOperacao { get; set; }
        /// <summary>
        /// Three navigations here target Item, two target Pessoa and two target ModeloEmail; with
        /// several relations to one type, the attributes are what tell them apart.
        /// </summary>
        [ForeignKey("ComandaMesaTaxaServicoProdutoID")]
        public virtual Item ComandaMesaTaxaServicoProduto { get; set; }
        [ForeignKey("EncomendaMarketPlaceFormaPagamentoDefaultID")]
        public virtual MarketPlaceFormaPagamento EncomendaMarketPlaceFormaPagamentoDefault { get; set; }
        [ForeignKey("EncomendaMarketPlaceProdutoDefaultID")]
        public virtual Item EncomendaMarketPlaceProdutoDefault { get; set; }
        /// <summary>
        /// The navigation's name ends in Objeto while its key is
        /// EncomendaMarketPlaceProdutoFreteID, so naming convention alone would not connect them;
        /// the attribute does.
        /// </summary>
        [ForeignKey("EncomendaMarketPlaceProdutoFreteID")]
        public virtual Item EncomendaMarketPlaceProdutoFreteObjeto { get; set; }
        [ForeignKey("EncomendaVendedorDefaultID")]
        public virtual Pessoa EncomendaVendedorDefault { get; set; }
        [ForeignKey("OrcamentoModeloEmailID")]
        public virtual ModeloEmail OrcamentoModeloEmail { get; set; }
        /// <summary>
        /// Pointing the foreign key at ID makes the primary key also the link to PainelControle, a
        /// one-to-one relation: the settings row belongs to the panel with the same ID, and a panel
        /// can't have two.
        /// </summary>
        [ForeignKey("ID")]
        public virtual PainelControle PainelControle { get; set; }
        [ForeignKey("VendaClientePadraoID")]
        public virtual Pessoa VendaClientePadrao { get; set; }
        [ForeignKey("VendaModeloEmailID")]
        public virtual ModeloEmail VendaModeloEmail { get; set; }
        [ForeignKey("VendaNaturezaOperacaoID")]
        public virtual NaturezaOperacao VendaNaturezaOperacao { get; set; }
        [ForeignKey("VendaPlanoContaID")]
        public virtual PlanoConta VendaPlanoConta { get; set; }
        [ForeignKey("VendaPrecoID")]
        public virtual Preco VendaPreco { get; set; }
        [ForeignKey("VendaSetorPadraoID")]
        public virtual Setor VendaSetorPadrao { get; set; }

        /// <summary>
        /// From here on every member is NotMapped. Entity Framework leaves them null when it loads
        /// a row and ignores them on save, so they hold GUIDs, codes and names only while the
        /// object is in memory.
        /// </summary>
        [NotMapped]
        public string CaixaOperacaoGUID { get; set; }
        [NotMapped]
        public string ComandaMesaTaxaServicoProdutoCodigo { get; set; }
        [NotMapped]
        public string ComandaMesaTaxaServicoProdutoGUID { get; set; }
        [NotMapped]
        public string ComandaMesaTaxaServicoProdutoNome { get; set; }
        [NotMapped]
        public string CompraCentroResultadoNome { get; set; }
        [NotMapped]
        public string CompraFornecedorPadraoCodigo { get; set; }
        [NotMapped]
        public string CompraFornecedorPadraoNome { get; set; }
        [NotMapped]
        public string CompraPlanoContaNome { get; set; }
        [NotMapped]
        public string CotacaoCompraModeloEmailNome { get; set; }
        [NotMapped]
        public string EncomendaMarketPlaceFormaPagamentoDefaultGUID { get; set; }
        [NotMapped]
        public string EncomendaMarketPlaceFormaPagamentoDefaultNome { get; set; }
        [NotMapped]
        public string EncomendaMarketPlaceProdutoDefaultCodigo { get; set; }
        [NotMapped]
        public string EncomendaMarketPlaceProdutoDefaultGUID { get; set; }
        [NotMapped]
        public string EncomendaMarketPlaceProdutoDefaultNome { get; set; }
        [NotMapped]
        public string EncomendaMarketPlaceProdutoFreteGUID { get; set; }
        [NotMapped]
        public string EncomendaModeloEmailNome { get; set; }
        [NotMapped]
        public string EncomendaVendedorDefaultGUID { get; set; }
        [NotMapped]
        public string EncomendaVendedorDefaultNome { get; set; }
        [NotMapped]
        public string OrcamentoModeloEmailGUID { get; set; }
        [NotMapped]
        public string OrcamentoModeloEmailNome { get; set; }
        [NotMapped]
        public string OrdemServicoComissaoNome { get; set; }
        [NotMapped]
        public string OrdemServicoFluxoTrabalhoNome { get; set; }
        [NotMapped]
        public string OrdemServicoModeloEmailNome { get; set; }
        [NotMapped]
        public string OrdemServicoPrecoNome { get; set; }
        [NotMapped]
        public string OrdemServicoProcessoNome { get; set; }
        [NotMapped]
        public string PedidoCompraModeloEmailNome { get; set; }
        [NotMapped]
        public string VendaCentroResultadoNome { get; set; }
        [NotMapped]
        public string VendaClientePadraoCodigo { get; set; }
        [NotMapped]
        public string VendaClientePadraoGUID { get; set; }
        [NotMapped]
        public string VendaClientePadraoNome { get; set; }
        [NotMapped]
        public string VendaModeloEmailGUID { get; set; }
        [NotMapped]
        public string VendaModeloEmailNome { get; set; }
        [NotMapped]
        public string VendaNaturezaOperacaoGUID { get; set; }
        [NotMapped]
        public string VendaNaturezaOperacaoNome { get; set; }
        [NotMapped]
        public string VendaPlanoContaGUID { get; set; }
        [NotMapped]
        public string VendaPlanoContaNome { get; set; }
        [NotMapped]
        public string VendaPrecoGUID { get; set; }
        [NotMapped]
        public string VendaPrecoNome { get; set; }
        [NotMapped]
        public string VendaSetorPadraoGUID { get; set; }
        [NotMapped]
        public string VendaSetorPadraoNome { get; set; }
    }
}
