/*
 * Entity Framework 6 context for the whole application. It extends the ASP.NET Identity context
 * for Usuario and exposes one DbSet per business table, grouped by module. OnModelCreating sets
 * table names, a few relationships and decimal precisions. Saving has several entry points: the
 * SaveChanges override stamps creation and edit dates, GUIDs and company and establishment ids
 * from CurrentUser; SaveChanges(object) and SaveChangesBasicAuditoria also write audit rows;
 * SaveChangesBasic only saves. The audited paths set CurrentUser, record edits and deletions, save
 * so new rows get their keys, record the inserts, then save again, and every path rethrows EF save
 * errors as a plain Exception with a readable message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.Validation;
using System.Linq;
using System.Linq.Expressions;

namespace Models
{
    using Aeb;
    using Bi;
    using Cervejaria;
    using dbo;
    using Configuracao;
    using Contratos;
    using Crm;
    using Delivery;
    using Estoque;
    using Financeiro;
    using Fiscal;
    using Frota;
    using Gerencia;
    using GP;
    using Manufatura;
    using Movimentacao;
    using Patrimonio;
    using Pdv;
    using Ponto;
    using RH;
    using Seguranca;
    using Sped;
    using System;
    using Enumerador.Seguranca;
    using System.Configuration;
    using Infra.Information;
    using Microsoft.AspNet.Identity.EntityFramework;

    /// <summary>
    /// Deriving from the Identity context maps the Identity user, role, claim and login tables
    /// alongside the business sets. The user type is Usuario, whose EmpresaID, EstabelecimentoID,
    /// Email and Auditoria values are read while saving.
    /// </summary>
    public class EntitiesContext : IdentityDbContext<Usuario>
    {

        /// <summary>
        /// User on whose behalf changes are saved. SaveChanges(object) and
        /// SaveChangesBasicAuditoria overwrite it on every call. The parameterless SaveChanges and
        /// Save read whatever value was set last. When it is still null, company and establishment
        /// ids are not filled, and the audit code dereferences it, so the audited paths need a
        /// non-null Usuario.
        /// </summary>
        public Usuario CurrentUser { get; set; }

        /// <summary>
        /// Text built by DbEntityValidationException: each validation failure appends one line
        /// here, and the whole text is then thrown as the message. It is an instance field, not a
        /// local, so every save made with this context shares it.
        /// </summary>
        string errorMessage = string.Empty;

        #region AEB
        /// <summary>
        /// Each set below maps one entity type. The pluralizing convention is removed in
        /// OnModelCreating, so each table takes the class name itself rather than a pluralized
        /// form. Most sets are virtual, which lets a subclass or test double replace them.
        /// </summary>
        public virtual DbSet<Ambiente> Ambiente { get; set; }
        public virtual DbSet<AtendimentoTipo> AtendimentoTipo { get; set; }
        public virtual DbSet<AtendimentoAeb> AtendimentoAeb { get; set; }
        public virtual DbSet<Comanda> Comanda { get; set; }
        public virtual DbSet<Observacao> Observacao { get; set; }
        public virtual DbSet<Pedido> Pedido { get; set; }
        public virtual DbSet<PedidoItem> PedidoItem { get; set; }
        public virtual DbSet<PedidoItemDesconto> PedidoItemDesconto { get; set; }
        public virtual DbSet<PedidoItemComplemento> PedidoItemComplemento { get; set; }
        public virtual DbSet<PedidoItemExclusao> PedidoItemExclusao { get; set; }
        public virtual DbSet<PedidoItemTransferencia> PedidoItemTransferencia { get; set; }
        public virtual DbSet<PedidoObservacao> PedidoObservacao { get; set; }
        public virtual DbSet<PedidoHistorico> PedidoHistorico { get; set; }
        public virtual DbSet<PedidoStatus> PedidoStatus { get; set; }
        #endregion AEB

        #region BI
        /// <summary>
        /// Dashboard definitions with their tabs, items, fields, filters and widgets.
        /// OnModelCreating configures none of these types, so any parent and child links between
        /// them come from the entity classes and EF's conventions.
        /// </summary>
        public virtual DbSet<Dashboard> Dashboard { get; set; }
        public virtual DbSet<DashboardGrafico> DashboardGrafico { get; set; }
        public virtual DbSet<DashboardResultado> DashboardResultado { get; set; }
        public virtual DbSet<DashboardResultadoCampo> DashboardResultadoCampo { get; set; }
        public virtual DbSet<DashboardResultadoFiltro> DashboardResultadoFiltro { get; set; }
        public virtual DbSet<DashboardResultadoFormula> DashboardResultadoFormula { get; set; }
        public virtual DbSet<DashboardResultadoJoin> DashboardResultadoJoin { get; set; }
        public virtual DbSet<DashboardTab> DashboardTab { get; set; }
        public virtual DbSet<DashboardTabItem> DashboardTabItem { get; set; }
        public virtual DbSet<DashboardTabItemCampo> DashboardTabItemCampo { get; set; }
        public virtual DbSet<DashboardTabItemCampoAlerta> DashboardTabItemCampoAlerta { get; set; }
        public virtual DbSet<DashboardTabItemCalculo> DashboardTabItemCalculo { get; set; }
        public virtual DbSet<DashboardTabItemFiltro> DashboardTabItemFiltro { get; set; }
        public virtual DbSet<DashboardTabItemModelo> DashboardTabItemModelo { get; set; }
        public virtual DbSet<DashboardTabItemPivotColunasLinhas> DashboardTabItemPivotColunasLinhas { get; set; }
        public virtual DbSet<DashboardTabItemWidget> DashboardTabItemWidget { get; set; }
        public virtual DbSet<DashboardTabItemUsuario> DashboardTabItemUsuario { get; set; }
        public virtual DbSet<MenuBi> MenuBi { get; set; }
        public virtual DbSet<MenuBiUsuario> MenuBiUsuario { get; set; }
        #endregion BI

        #region CERVEJARIA
        /// <summary>
        /// Sole set of its module. Like most sets here, its table and keys follow conventions and
        /// attributes on the class.
        /// </summary>
        public virtual DbSet<ControleBarril> ControleBarril { get; set; }
        #endregion CERVEJARIA

        #region DBO
        /// <summary>
        /// Shared reference and master data. Estabelecimento is the only type in this group with
        /// explicit relationship mapping in OnModelCreating, alongside MarketPlace.
        /// </summary>
        public virtual DbSet<Bairro> Bairro { get; set; }
        public virtual DbSet<Banco> Banco { get; set; }
        public virtual DbSet<Cargo> Cargo { get; set; }
        public virtual DbSet<Cep> Cep { get; set; }
        public virtual DbSet<Departamento> Departamento { get; set; }
        public virtual DbSet<Empresa> Empresa { get; set; }
        public virtual DbSet<EmpresaSocio> EmpresaSocio { get; set; }
        /// <summary>
        /// Estabelecimento and MarketPlace point at each other. OnModelCreating gives
        /// Estabelecimento an optional link to one MarketPlace, and gives every MarketPlace a
        /// required link back to an Estabelecimento.
        /// </summary>
        public virtual DbSet<Estabelecimento> Estabelecimento { get; set; }
        public virtual DbSet<EstabelecimentoAutorizacaoDownload> EstabelecimentoAutorizacaoDownload { get; set; }
        public virtual DbSet<EstabelecimentoCertificado> EstabelecimentoCertificado { get; set; }
        public virtual DbSet<EstabelecimentoConfiguracao> EstabelecimentoConfiguracao { get; set; }
        public virtual DbSet<EstabelecimentoConfiguracaoNFCe> EstabelecimentoConfiguracaoNFCe { get; set; }
        public virtual DbSet<EstabelecimentoContato> EstabelecimentoContato { get; set; }
        public virtual DbSet<EstabelecimentoEmail> EstabelecimentoEmail { get; set; }
        public virtual DbSet<EstabelecimentoHistorico> EstabelecimentoHistorico { get; set; }
        public virtual DbSet<Equipe> Equipe { get; set; }
        public virtual DbSet<EquipePessoa> EquipePessoa { get; set; }
        public virtual DbSet<Agenda> Agenda { get; set; }
        public virtual DbSet<AgendaComentario> AgendaComentario { get; set; }
        public virtual DbSet<AgendaParticipante> AgendaParticipante { get; set; }
        public virtual DbSet<Holding> Holding { get; set; }
        public virtual DbSet<MetaProjecao> MetaProjecao { get; set; }
        public virtual DbSet<MetaProjecaoItem> MetaProjecaoItem { get; set; }
        public virtual DbSet<Municipio> Municipio { get; set; }
        public virtual DbSet<ModeloEmail> ModeloEmail { get; set; }
        public virtual DbSet<Pais> Pais { get; set; }
        public virtual DbSet<Pessoa> Pessoa { get; set; }
        public virtual DbSet<PessoaAdministradora> PessoaAdministradora { get; set; }
        public virtual DbSet<PessoaAnexo> PessoaAnexo { get; set; }
        public virtual DbSet<PessoaBanco> PessoaBanco { get; set; }
        public virtual DbSet<PessoaComissao> PessoaComissao { get; set; }
        public virtual DbSet<PessoaContato> PessoaContato { get; set; }
        public virtual DbSet<PessoaCredito> PessoaCredito { get; set; }
        public virtual DbSet<PessoaEndereco> PessoaEndereco { get; set; }
        public virtual DbSet<PessoaEstabelecimento> PessoaEstabelecimento { get; set; }
        public virtual DbSet<PessoaFormaPagamento> PessoaFormaPagamento { get; set; }
        public virtual DbSet<PessoaGrupo> PessoaGrupo { get; set; }
        public virtual DbSet<PessoaSituacao> PessoaSituacao { get; set; }
        public virtual DbSet<PessoaSocio> PessoaSocio { get; set; }
        public virtual DbSet<UF> UF { get; set; }
        public virtual DbSet<TabelasSped> TabelasSped { get; set; }
        public virtual DbSet<EstabelecimentoConfiguracaoNFSeNotas> EstabelecimentoConfiguracaoNFSeNotas { get; set; }
        #endregion

        #region CONFIGURACAO

        /// <summary>
        /// A Dispositivo can refer to another Dispositivo through
        /// FinalizarVendaAutomaticoDispositivoID, which OnModelCreating maps as an optional
        /// self-reference.
        /// </summary>
        public virtual DbSet<Dispositivo> Dispositivo { get; set; }
        public virtual DbSet<DispositivoCategoria> DispositivoCategoria { get; set; }
        public virtual DbSet<DispositivoFormaPagamento> DispositivoFormaPagamento { get; set; }
        public virtual DbSet<DispositivoImpressoraMarketPlace> DispositivoImpressoraMarketPlace { get; set; }
        public virtual DbSet<DispositivoMarketPlace> DispositivoMarketPlace { get; set; }
        public virtual DbSet<DispositivoProduto> DispositivoProduto { get; set; }
        public virtual DbSet<DispositivoParametro> DispositivoParametro { get; set; }
        public virtual DbSet<Download> Download { get; set; }
        public virtual DbSet<EventoLog> EventoLog { get; set; }
        public virtual DbSet<Filtro> Filtro { get; set; }
        public virtual DbSet<FiltroItem> FiltroItem { get; set; }
        public virtual DbSet<Favorito> Favorito { get; set; }
        public virtual DbSet<Impressora> Impressora { get; set; }
        public virtual DbSet<Integracao> Integracao { get; set; }
        public virtual DbSet<Mensageria> Mensageria { get; set; }
        public virtual DbSet<Mensageiro> Mensageiro { get; set; }
        public virtual DbSet<Notificacao> Notificacao { get; set; }
        /// <summary>
        /// PainelControle is the principal of one-to-one links to its sub-panels. In
        /// OnModelCreating each sub-panel is optional for the panel, must have a panel, and is
        /// deleted with it.
        /// </summary>
        public virtual DbSet<PainelControle> PainelControle { get; set; }
        public virtual DbSet<PainelControleContrato> PainelControleContrato { get; set; }
        public virtual DbSet<PainelControleFinanceiro> PainelControleFinanceiro { get; set; }
        public virtual DbSet<PainelControleFiscal> PainelControleFiscal { get; set; }
        public virtual DbSet<PainelControleGeral> PainelControleGeral { get; set; }
        public virtual DbSet<PainelControleManufatura> PainelControleManufatura { get; set; }
        public virtual DbSet<PainelControlePonto> PainelControlePonto { get; set; }
        public virtual DbSet<IntegracaoPOS> IntegracaoPOS { get; set; }

        #endregion

        #region CONTRATOS
        /// <summary>
        /// Contract sets. None gets explicit mapping in OnModelCreating, so decimals here use EF's
        /// default precision unless the classes say otherwise.
        /// </summary>
        public virtual DbSet<Contrato> Contrato { get; set; }
        public virtual DbSet<ContratoAditivos> ContratoAditivos { get; set; }
        public virtual DbSet<ContratoAnexo> ContratoAnexo { get; set; }
        public virtual DbSet<ContratoFinanceiroParcela> ContratoFinanceiroParcela { get; set; }
        public virtual DbSet<ContratoGrupo> ContratoGrupo { get; set; }
        public virtual DbSet<ContratoHistorico> ContratoHistorico { get; set; }
        public virtual DbSet<ContratoModelos> ContratoModelos { get; set; }
        public virtual DbSet<ContratoProduto> ContratoProduto { get; set; }
        public virtual DbSet<ContratoRenovacao> ContratoRenovacao { get; set; }
        /// <summary>
        /// The property name differs from the entity type ContratosRenovacaoItens. Code queries
        /// through this property name, while the table name follows the type.
        /// </summary>
        public virtual DbSet<ContratosRenovacaoItens> ContratoRenovacaoItens { get; set; }
        public virtual DbSet<ContratoServico> ContratoServico { get; set; }
        public virtual DbSet<ContratoSocio> ContratoSocio { get; set; }
        public virtual DbSet<ContratoSituacao> ContratoSituacao { get; set; }
        #endregion CONTRATOS

        #region CRM
        /// <summary>
        /// Service, workflow, survey, route and task sets. Any relationships among them come from
        /// the entity classes, not from OnModelCreating.
        /// </summary>
        public virtual DbSet<Atendimento> Atendimento { get; set; }
        public virtual DbSet<AtendimentoSituacao> AtendimentoSituacao { get; set; }
        public virtual DbSet<AtendimentoWebHook> AtendimentoWebHook { get; set; }
        public virtual DbSet<CheckList> CheckList { get; set; }
        public virtual DbSet<CheckListItem> CheckListItem { get; set; }
        public virtual DbSet<FluxoTrabalho> FluxoTrabalho { get; set; }
        public virtual DbSet<FluxoTrabalhoProcesso> FluxoTrabalhoProcesso { get; set; }
        public virtual DbSet<FluxoTrabalhoUsuario> FluxoTrabalhoUsuario { get; set; }
        public virtual DbSet<ModeloDocumento> ModeloDocumento { get; set; }
        public virtual DbSet<NpsAvaliacao> NpsAvaliacao { get; set; }
        public virtual DbSet<NpsAvaliacaoPergunta> NpsAvaliacaoPergunta { get; set; }
        public virtual DbSet<NpsAvaliacaoResposta> NpsAvaliacaoResposta { get; set; }
        public virtual DbSet<NpsAvaliacaoRespostaItem> NpsAvaliacaoRespostaItem { get; set; }
        public virtual DbSet<Pergunta> Pergunta { get; set; }
        public virtual DbSet<PerguntaItem> PerguntaItem { get; set; }
        public virtual DbSet<Prioridade> Prioridade { get; set; }
        public virtual DbSet<Processo> Processo { get; set; }
        public virtual DbSet<ProcessoQuestionario> ProcessoQuestionario { get; set; }
        public virtual DbSet<ProcessoCheckList> ProcessoCheckList { get; set; }
        public virtual DbSet<Rota> Rota { get; set; }
        public virtual DbSet<RotaItem> RotaItem { get; set; }
        public virtual DbSet<RotaParticipantes> RotaParticipantes { get; set; }
        public virtual DbSet<RotaMapeamento> RotaMapeamento { get; set; }
        public virtual DbSet<RotaMapeamentoItens> RotaMapeamentoItens { get; set; }
        public virtual DbSet<Segmento> Segmento { get; set; }
        public virtual DbSet<Situacao> Situacao { get; set; }
        public virtual DbSet<SubModeloDocumento> SubModeloDocumento { get; set; }
        public virtual DbSet<SubModeloDocumentoAgrupamento> SubModeloDocumentoAgrupamento { get; set; }
        public virtual DbSet<SubModeloDocumentoExibicao> SubModeloDocumentoExibicao { get; set; }
        public virtual DbSet<Tarefa> Tarefa { get; set; }
        public virtual DbSet<TarefaAlocadores> TarefaAlocadores { get; set; }
        public virtual DbSet<TarefaAnexo> TarefaAnexo { get; set; }
        public virtual DbSet<TarefaComentario> TarefaComentario { get; set; }
        public virtual DbSet<TarefaCheckList> TarefaCheckList { get; set; }
        public virtual DbSet<TarefaDetalhe> TarefaDetalhe { get; set; }
        public virtual DbSet<TarefaHistorico> TarefaHistorico { get; set; }
        public virtual DbSet<TarefaQuestionario> TarefaQuestionario { get; set; }
        #endregion CRM

        #region DELIVERY
        /// <summary>
        /// Delivery area, opening hours and delivery fee sets, mapped by convention only.
        /// </summary>
        public virtual DbSet<Area> Area { get; set; }
        public virtual DbSet<AreaExclusao> AreaExclusao { get; set; }
        public virtual DbSet<HorarioFuncionamento> HorarioFuncionamento { get; set; }
        public virtual DbSet<Publicacao> Publicacao { get; set; }
        public virtual DbSet<TaxaEntrega> TaxaEntrega { get; set; }
        public virtual DbSet<TaxaEntregaDistancia> TaxaEntregaDistancia { get; set; }
        public virtual DbSet<TaxaEntregaBairro> TaxaEntregaBairro { get; set; }
        public virtual DbSet<TaxaEntregaDiferenciada> TaxaEntregaDiferenciada { get; set; }
        #endregion

        #region ESTOQUE
        /// <summary>
        /// Stock adjustment, count, purchase and transfer sets. None gets explicit mapping in
        /// OnModelCreating, so their tables, keys and decimals follow EF's conventions and any
        /// attributes on the classes.
        /// </summary>
        public virtual DbSet<AcertoAjuste> AcertoAjuste { get; set; }
        public virtual DbSet<AcertoAjusteItem> AcertoAjusteItem { get; set; }
        public virtual DbSet<AcertoAjusteItemGrade> AcertoAjusteItemGrade { get; set; }
        public virtual DbSet<AcertoAjusteItemLote> AcertoAjusteItemLote { get; set; }
        public virtual DbSet<AcertoAjusteMotivo> AcertoAjusteMotivo { get; set; }
        public virtual DbSet<Balanco> Balanco { get; set; }
        public virtual DbSet<BalancoItem> BalancoItem { get; set; }
        public virtual DbSet<BalancoItemGrade> BalancoItemGrade { get; set; }
        public virtual DbSet<BalancoItemLote> BalancoItemLote { get; set; }
        public virtual DbSet<CotacaoCompra> CotacaoCompra { get; set; }
        public virtual DbSet<CotacaoCompraFornecedor> CotacaoCompraFornecedor { get; set; }
        public virtual DbSet<CotacaoCompraItem> CotacaoCompraItem { get; set; }
        public virtual DbSet<CotacaoCompraItemFornecedor> CotacaoCompraItemFornecedor { get; set; }
        public virtual DbSet<Encerramento> Encerramento { get; set; }
        public virtual DbSet<PedidoCompra> PedidoCompra { get; set; }
        public virtual DbSet<PedidoCompraItem> PedidoCompraItem { get; set; }
        public virtual DbSet<Setor> Setor { get; set; }
        public virtual DbSet<SolicitacaoCompra> SolicitacaoCompra { get; set; }
        public virtual DbSet<TransferenciaEstoque> TransferenciaEstoque { get; set; }
        public virtual DbSet<TransferenciaEstoqueItem> TransferenciaEstoqueItem { get; set; }
        public virtual DbSet<TransferenciaEstoqueItemGrade> TransferenciaEstoqueItemGrade { get; set; }
        public virtual DbSet<TransferenciaEstoqueItemGradeAutorizado> TransferenciaEstoqueItemGradeAutorizado { get; set; }
        public virtual DbSet<TransferenciaEstoqueItemLote> TransferenciaEstoqueItemLote { get; set; }
        public virtual DbSet<TransferenciaEstoqueItemLoteAutorizado> TransferenciaEstoqueItemLoteAutorizado { get; set; }
        public virtual DbSet<Fechamento> Fechamento { get; set; }
        public virtual DbSet<FechamentoItem> FechamentoItem { get; set; }
        public virtual DbSet<Contagem> Contagem { get; set; }
        public virtual DbSet<ContagemItem> ContagemItem { get; set; }

        #endregion ESTOQUE

        #region EVENTOS
        /// <summary>
        /// Qualified as Evento.Evento because, inside namespace Models, the plain name Evento
        /// resolves to the namespace rather than the class.
        /// </summary>
        public virtual DbSet<Evento.Evento> Evento { get; set; }
        public virtual DbSet<Evento.EventoPedidoOrigem> EventoPedidoOrigem { get; set; }
        public virtual DbSet<Evento.EventoItemDestino> EventoItemDestino { get; set; }
        #endregion EVENTOS

        #region FINANCEIRO
        /// <summary>
        /// Financial sets. Of these, only PlanoConta gets explicit mapping in OnModelCreating: an
        /// optional counterpart account.
        /// </summary>
        public virtual DbSet<BoletoArquivoRemessa> BoletoArquivoRemessa { get; set; }
        public virtual DbSet<BoletoArquivoRemessaItem> BoletoArquivoRemessaItem { get; set; }
        public virtual DbSet<Boleto> Boleto { get; set; }
        public virtual DbSet<BoletoItem> BoletoItem { get; set; }
        public virtual DbSet<CartaoCredito> CartaoCredito { get; set; }
        public virtual DbSet<CartaoCreditoFatura> CartaoCreditoFatura { get; set; }
        public virtual DbSet<CartaoCreditoFaturaItem> CartaoCreditoFaturaItem { get; set; }
        public virtual DbSet<CentroResultado> CentroResultado { get; set; }
        public virtual DbSet<ConciliacaoBancaria> ConciliacaoBancaria { get; set; }
        public virtual DbSet<ConciliacaoBancariaTransacao> ConciliacaoBancariaTransacao { get; set; }
        public virtual DbSet<ConciliacaoBancariaTransacaoNaoConciliada> ConciliacaoBancariaTransacaoNaoConciliada { get; set; }
        public virtual DbSet<ConciliacaoBancariaTransacaoReferencia> ConciliacaoBancariaTransacaoReferencia { get; set; }
        public virtual DbSet<Cheque> Cheque { get; set; }
        public virtual DbSet<ChequeHistorico> ChequeHistorico { get; set; }
        public virtual DbSet<ConciliacaoFinanceira> ConciliacaoFinanceira { get; set; }
        public virtual DbSet<ConciliacaoFinanceiraItem> ConciliacaoFinanceiraItem { get; set; }
        public virtual DbSet<ConciliacaoFinanceiraItemAjuste> ConciliacaoFinanceiraItemAjuste { get; set; }
        public virtual DbSet<ConciliacaoFinanceiraItemNaoConciliadas> ConciliacaoFinanceiraItemNaoConciliadas { get; set; }
        public virtual DbSet<ConciliacaoFinanceiraItemNaoEncontrada> ConciliacaoFinanceiraItemNaoEncontrada { get; set; }
        public virtual DbSet<ConciliacaoFinanceiraItemJaConciliadas> ConciliacaoFinanceiraItemJaConciliadas { get; set; }
        public virtual DbSet<Comissao> Comissao { get; set; }
        public virtual DbSet<ComissaoCategoria> ComissaoCategoria { get; set; }
        public virtual DbSet<ComissaoEstabelecimento> ComissaoEstabelecimento { get; set; }
        public virtual DbSet<ComissaoFechamento> ComissaoFechamento { get; set; }
        public virtual DbSet<ComissaoFechamentoPessoa> ComissaoFechamentoPessoa { get; set; }
        public virtual DbSet<ComissaoFechamentoPessoaItem> ComissaoFechamentoPessoaItem { get; set; }
        public virtual DbSet<ComissaoItem> ComissaoItem { get; set; }
        public virtual DbSet<ComissaoRatear> ComissaoRatear { get; set; }
        public virtual DbSet<ComissaoTabela> ComissaoTabela { get; set; }
        public virtual DbSet<CondicaoPagamento> CondicaoPagamento { get; set; }
        public virtual DbSet<CondicaoPagamentoParcela> CondicaoPagamentoParcela { get; set; }
        public virtual DbSet<Conferencia> Conferencia { get; set; }
        public virtual DbSet<Conta> Conta { get; set; }
        public virtual DbSet<ContaAnexo> ContaAnexo { get; set; }
        public virtual DbSet<ContaComissao> ContaComissao { get; set; }
        public virtual DbSet<ContaFinanceira> ContaFinanceira { get; set; }
        public virtual DbSet<ContaFinanceiraAgenteCobrador> ContaFinanceiraAgenteCobrador { get; set; }
        public virtual DbSet<ContaFinanceiraEstabelecimento> ContaFinanceiraEstabelecimento { get; set; }
        public virtual DbSet<ContaFinanceiraUsuario> ContaFinanceiraUsuario { get; set; }
        public virtual DbSet<ContaPagamento> ContaPagamento { get; set; }
        public virtual DbSet<ContaRateio> ContaRateio { get; set; }
        public virtual DbSet<DescontoEncargo> DescontoEncargo { get; set; }
        public virtual DbSet<DREModelo> DREModelo { get; set; }
        public virtual DbSet<DREModeloAgrupador> DREModeloAgrupador { get; set; }
        public virtual DbSet<DREModeloAgrupadorItem> DREModeloAgrupadorItem { get; set; }
        public virtual DbSet<Estorno> Estorno { get; set; }
        public virtual DbSet<FormaPagamento> FormaPagamento { get; set; }
        public virtual DbSet<FormaPagamentoCondicaoPagamento> FormaPagamentoCondicaoPagamento { get; set; }
        public virtual DbSet<FormaPagamentoEstabelecimento> FormaPagamentoEstabelecimento { get; set; }
        public virtual DbSet<Negociacao> Negociacao { get; set; }
        public virtual DbSet<NegociacaoConta> NegociacaoConta { get; set; }
        public virtual DbSet<NegociacaoNovaConta> NegociacaoNovaConta { get; set; }
        public virtual DbSet<Pagamento> Pagamento { get; set; }
        public virtual DbSet<PagamentoItem> PagamentoItem { get; set; }
        public virtual DbSet<PagamentoOnline> PagamentoOnline { get; set; }
        public virtual DbSet<PeriodoEncerramento> PeriodoEncerramento { get; set; }
        public virtual DbSet<PlanoConta> PlanoConta { get; set; }
        public virtual DbSet<PlanoContaResultado> PlanoContaResultado { get; set; }
        public virtual DbSet<ReciboAvulso> ReciboAvulso { get; set; }
        public virtual DbSet<TipoDocumento> TipoDocumento { get; set; }
        public virtual DbSet<TransferenciaConta> TransferenciaConta { get; set; }
        public virtual DbSet<RegraRateio> RegraRateio { get; set; }
        public virtual DbSet<RegraRateioEstabelecimento> RegraRateioEstabelecimento { get; set; }



        #endregion FINANCEIRO

        #region FISCAL
        /// <summary>
        /// The fiscal sets from here on are not virtual, apart from FormulaTributo, so unlike most
        /// sets they can't be overridden in a subclass. Querying and saving through them work the
        /// same way.
        /// </summary>
        public DbSet<DFEInutilizar> DFEInutilizar { get; set; }
        public DbSet<Documento> Documento { get; set; }
        public DbSet<DocumentoCCE> DocumentoCCE { get; set; }
        public DbSet<DocumentoDocumentoReferenciado> DocumentoDocumentoReferenciado { get; set; }
        public DbSet<DocumentoFormaPagamento> DocumentoFormaPagamento { get; set; }
        public DbSet<DocumentoFormaPagamentoParcela> DocumentoFormaPagamentoParcela { get; set; }
        public DbSet<DocumentoInformacaoComplementar> DocumentoInformacaoComplementar { get; set; }
        /// <summary>
        /// DocumentoItem is the only fiscal type with custom precision: price to ten decimals,
        /// quantity and factor to four.
        /// </summary>
        public DbSet<DocumentoItem> DocumentoItem { get; set; }
        public DbSet<DocumentoItemGrade> DocumentoItemGrade { get; set; }
        public DbSet<DocumentoItemLote> DocumentoItemLote { get; set; }
        public DbSet<DocumentoItemTributo> DocumentoItemTributo { get; set; }
        public DbSet<DocumentoLog> DocumentoLog { get; set; }
        public DbSet<DocumentoLote> DocumentoLote { get; set; }
        public DbSet<DocumentoLoteItem> DocumentoLoteItem { get; set; }
        public DbSet<DocumentoAIRPS> DocumentoAIRPS { get; set; }
        public DbSet<DocumentoMovimento> DocumentoMovimento { get; set; }
        public DbSet<DocumentoIntegracao> DocumentoIntegracao { get; set; }
        public DbSet<DocumentoMDFeLocalCarregamento> DocumentoMDFeLocalCarregamento { get; set; }
        public DbSet<DocumentoMDFeLocalDescarregamento> DocumentoMDFeLocalDescarregamento { get; set; }
        public DbSet<DocumentoMDFeNFe> DocumentoMDFeNFe { get; set; }
        public DbSet<DocumentoMDFeUFPercurso> DocumentoMDFeUFPercurso { get; set; }
        public DbSet<DocumentoMDFeVeiculoTracao> DocumentoMDFeVeiculoTracao { get; set; }
        public DbSet<DocumentoMDFeVeiculoTracaoCondutor> DocumentoMDFeVeiculoTracaoCondutor { get; set; }
        public DbSet<DocumentoNFS> DocumentoNFS { get; set; }
        public DbSet<DocumentoTransportador> DocumentoTransportador { get; set; }
        public DbSet<DocumentoVolume> DocumentoVolume { get; set; }
        public DbSet<DocumentoVolumeLacre> DocumentoVolumeLacre { get; set; }
        public DbSet<EquipamentoCFe> EquipamentoCFe { get; set; }
        public DbSet<EquipamentoPOS> EquipamentoPOS { get; set; }
        public virtual DbSet<FormulaTributo> FormulaTributo { get; set; }
        public DbSet<FormulaTributoCFOP> FormulaTributoCFOP { get; set; }
        public DbSet<GrupoTributacao> GrupoTributacao { get; set; }
        public DbSet<InformacaoAdicional> InformacaoAdicional { get; set; }
        public DbSet<InformacaoComplementar> InformacaoComplementar { get; set; }
        public DbSet<Manifesto> Manifesto { get; set; }
        public DbSet<ManifestoLog> ManifestoLog { get; set; }
        public DbSet<NaturezaOperacao> NaturezaOperacao { get; set; }
        public DbSet<Operacao> Operacao { get; set; }
        public DbSet<OperacaoUsuario> OperacaoUsuario { get; set; }
        public DbSet<OperacaoInterestadual> OperacaoInterestadual { get; set; }
        public DbSet<RegraTributacao> RegraTributacao { get; set; }
        public DbSet<RegraTributacaoFormulaTributo> RegraTributacaoFormulaTributo { get; set; }
        public DbSet<RegraTributacaoNCM> RegraTributacaoNCM { get; set; }
        public DbSet<RegraTributacaoNBS> RegraTributacaoNBS { get; set; }
        public DbSet<RegraTributacaoItem> RegraTributacaoItem { get; set; }
        public DbSet<RegraTributacaoEstabelecimento> RegraTributacaoEstabelecimento { get; set; }
        public DbSet<SPEDFiscal> SPEDFiscal { get; set; }
        public DbSet<Tributo> Tributo { get; set; }
        #endregion FISCAL

        #region FROTA

        /// <summary>
        /// Fleet sets, also not virtual.
        /// </summary>
        public DbSet<Veiculo> Veiculo { get; set; }
        public DbSet<VeiculoCondutor> VeiculoCondutor { get; set; }
        public DbSet<VeiculoEstabelecimento> VeiculoEstabelecimento { get; set; }

        #endregion FROTA

        #region GERENCIA
        /// <summary>
        /// Subscription, licence, lead, help and news sets, mapped by convention only.
        /// </summary>
        public virtual DbSet<Assinatura> Assinatura { get; set; }
        public virtual DbSet<AssinaturaLog> AssinaturaLog { get; set; }
        public virtual DbSet<AssinaturaModulo> AssinaturaModulo { get; set; }
        public virtual DbSet<AssinaturaOcorrencia> AssinaturaOcorrencia { get; set; }
        public virtual DbSet<AssinaturaPeriodo> AssinaturaPeriodo { get; set; }
        public virtual DbSet<AssinaturaValor> AssinaturaValor { get; set; }
        public virtual DbSet<AssinaturaUsuario> AssinaturaUsuario { get; set; }
        public virtual DbSet<Banner> Banner { get; set; }
        public virtual DbSet<BaseDados> BaseDados { get; set; }
        public virtual DbSet<Instrucoes> Instrucoes { get; set; }
        public virtual DbSet<Concorrente> Concorrente { get; set; }
        public virtual DbSet<Fonte> Fonte { get; set; }
        public virtual DbSet<Fluxo> Fluxo { get; set; }
        public virtual DbSet<FluxoAnexo> FluxoAnexo { get; set; }
        public virtual DbSet<FluxoComentario> FluxoComentario { get; set; }
        public virtual DbSet<FluxoHistorico> FluxoHistorico { get; set; }
        public virtual DbSet<Help> Help { get; set; }
        public virtual DbSet<HelpCampo> HelpCampo { get; set; }
        public virtual DbSet<HelpLink> HelpLink { get; set; }
        public virtual DbSet<HelpNoticia> HelpNoticia { get; set; }
        public virtual DbSet<Lead> Lead { get; set; }
        public virtual DbSet<LeadComentario> LeadComentario { get; set; }
        public virtual DbSet<LeadHistorico> LeadHistorico { get; set; }
        public virtual DbSet<LeadTarefa> LeadTarefa { get; set; }
        public virtual DbSet<Licenca> Licenca { get; set; }
        public virtual DbSet<LicencaHistoricoQtde> LicencaHistoricoQtde { get; set; }
        public virtual DbSet<LicencaHistoricoTempo> LicencaHistoricoTempo { get; set; }
        public virtual DbSet<LicencaModulo> LicencaModulo { get; set; }
        public virtual DbSet<LicencaPeriodo> LicencaPeriodo { get; set; }
        public virtual DbSet<LicencaTipo> LicencaTipo { get; set; }
        public virtual DbSet<LogEvento> LogEvento { get; set; }
        public virtual DbSet<Noticia> Noticia { get; set; }
        public virtual DbSet<Representante> Representante { get; set; }
        public virtual DbSet<RepresentanteBaseDados> RepresentanteBaseDados { get; set; }
        public virtual DbSet<Tarefas> Tarefas { get; set; }
        #endregion GERENCIA

        #region GP
        public virtual DbSet<FaseVaga> FaseVaga { get; set; }
        #endregion GP

        #region MANUFATURA
        /// <summary>
        /// Manufacturing sets. OnModelCreating gives ModeloOrdemProducaoItem, OrdemProducaoItem and
        /// OrdemProducaoMateriaPrima ten-decimal quantities.
        /// </summary>
        public virtual DbSet<ManufaturaArea> ManufaturaArea { get; set; }
        public virtual DbSet<ManufaturaMotivoCancelamento> ManufaturaMotivoCancelamento { get; set; }
        public virtual DbSet<ManufaturaPrioridade> ManufaturaPrioridade { get; set; }
        public virtual DbSet<ModeloLoteOrdemProducao> ModeloLoteOrdemProducao { get; set; }
        public virtual DbSet<ModeloLoteOrdemProducaoItem> ModeloLoteOrdemProducaoItem { get; set; }
        public virtual DbSet<ModeloOrdemProducao> ModeloOrdemProducao { get; set; }
        public virtual DbSet<ModeloOrdemProducaoItem> ModeloOrdemProducaoItem { get; set; }
        public virtual DbSet<ModeloOrdemProducaoRecurso> ModeloOrdemProducaoRecurso { get; set; }
        public virtual DbSet<OrdemProducao> OrdemProducao { get; set; }
        public virtual DbSet<OrdemProducaoItem> OrdemProducaoItem { get; set; }
        public virtual DbSet<OrdemProducaoMateriaPrima> OrdemProducaoMateriaPrima { get; set; }
        public virtual DbSet<OrdemProducaoRecurso> OrdemProducaoRecurso { get; set; }
        public virtual DbSet<OrdemProducaoHistorico> OrdemProducaoHistorico { get; set; }
        public virtual DbSet<RecursoProducao> RecursoProducao { get; set; }
        #endregion MANUFATURA

        #region MOVIMENTACAO
        /// <summary>
        /// Sales, item, price and promotion sets. This group carries most of the precision settings
        /// in OnModelCreating, on Item, ItemPreco, ItemCusto, ItemComposicao, ItemMedida,
        /// MovimentoItem, Tara and ColetagemItem.
        /// </summary>
        public virtual DbSet<AcompanhamentoProducao> AcompanhamentoProducao { get; set; }
        public virtual DbSet<BairroEstabelecimento> BairroEstabelecimento { get; set; }
        public virtual DbSet<Caixa> Caixa { get; set; }
        public virtual DbSet<CaixaValor> CaixaValor { get; set; }
        public virtual DbSet<CallCenterFormaPagamento> CallCenterFormaPagamento { get; set; }
        public virtual DbSet<Categoria> Categoria { get; set; }
        public virtual DbSet<Coletagem> Coletagem { get; set; }
        public virtual DbSet<ColetagemItem> ColetagemItem { get; set; }
        public virtual DbSet<ColetagemAdicional> ColetagemAdicional { get; set; }
        public virtual DbSet<Cor> Cor { get; set; }
        public virtual DbSet<Cupom> Cupom { get; set; }
        public virtual DbSet<CupomBairro> CupomBairro { get; set; }
        public virtual DbSet<CupomEstabelecimento> CupomEstabelecimento { get; set; }
        public virtual DbSet<CupomPessoa> CupomPessoa { get; set; }
        /// <summary>
        /// Qualified because Estoque is also an imported namespace. This is the Estoque class from
        /// Movimentacao, whose Qde and Fator get four decimal places in OnModelCreating.
        /// </summary>
        public virtual DbSet<Movimentacao.Estoque> Estoque { get; set; }
        public virtual DbSet<Fabricante> Fabricante { get; set; }
        public virtual DbSet<FrenteCaixa> FrenteCaixa { get; set; }
        public virtual DbSet<FrenteCaixaConfiguracao> FrenteCaixaConfiguracao { get; set; }
        public virtual DbSet<FrenteCaixaUsuario> FrenteCaixaUsuario { get; set; }
        public virtual DbSet<Grade> Grade { get; set; }
        public virtual DbSet<GradeItem> GradeItem { get; set; }
        /// <summary>
        /// Item is the principal of a required ItemComposicao collection, and OnModelCreating gives
        /// its eight cost columns ten decimal places.
        /// </summary>
        public virtual DbSet<Item> Item { get; set; }
        public virtual DbSet<ItemComposicao> ItemComposicao { get; set; }
        public virtual DbSet<ItemComplemento> ItemComplemento { get; set; }
        public virtual DbSet<ItemComplementoProduto> ItemComplementoProduto { get; set; }
        public virtual DbSet<ItemComplementoProdutoSubItem> ItemComplementoProdutoSubItem { get; set; }
        public virtual DbSet<ItemComplementoProdutoEstabelecimento> ItemComplementoProdutoEstabelecimento { get; set; }
        public virtual DbSet<ItemCusto> ItemCusto { get; set; }
        public virtual DbSet<ItemEstabelecimento> ItemEstabelecimento { get; set; }
        public virtual DbSet<ItemEstoque> ItemEstoque { get; set; }
        public virtual DbSet<ItemFornecedor> ItemFornecedor { get; set; }
        public virtual DbSet<ItemFornecedorPrecoDiferencial> ItemFornecedorPrecoDiferencial { get; set; }
        public virtual DbSet<ItemGrade> ItemGrade { get; set; }
        public virtual DbSet<ItemGTIN> ItemGTIN { get; set; }
        public virtual DbSet<ItemLote> ItemLote { get; set; }
        public virtual DbSet<ItemMedida> ItemMedida { get; set; }
        public virtual DbSet<ItemPreco> ItemPreco { get; set; }
        public virtual DbSet<ItemPrecoHistorico> ItemPrecoHistorico { get; set; }
        public virtual DbSet<ItemSetorSaida> ItemSetorSaida { get; set; }
        public virtual DbSet<ItemTara> ItemTara { get; set; }
        public virtual DbSet<ItemAmbienteImpressao> ItemAmbienteImpressao { get; set; }
        public virtual DbSet<ItemTributo> ItemTributo { get; set; }
        public virtual DbSet<ItemTributoCFOP> ItemTributoCFOP { get; set; }
        public virtual DbSet<Marca> Marca { get; set; }
        public virtual DbSet<MarketPlace> MarketPlace { get; set; }
        public virtual DbSet<MarketPlaceFormaPagamento> MarketPlaceFormaPagamento { get; set; }
        public virtual DbSet<MarketPlacePedido> MarketPlacePedido { get; set; }
        public virtual DbSet<MarketPlacePedidoItem> MarketPlacePedidoItem { get; set; }
        /// <summary>
        /// The property name differs from the entity type MarketPlacePedidoItemSubItem. Code uses
        /// this name, while the table follows the type.
        /// </summary>
        public virtual DbSet<MarketPlacePedidoItemSubItem> MarketPlacePedidoSubItem { get; set; }
        public virtual DbSet<MarketPlacePedidoPagamento> MarketPlacePedidoPagamento { get; set; }
        public virtual DbSet<Medida> Medida { get; set; }
        public virtual DbSet<MenuMovimentacao> MenuMovimentacao { get; set; }
        public virtual DbSet<MenuMovimentacaoItem> MenuMovimentacaoItem { get; set; }
        public virtual DbSet<MenuMovimentacaoItemSub> MenuMovimentacaoItemSub { get; set; }
        public virtual DbSet<MenuEstabelecimento> MenuEstabelecimento { get; set; }
        public virtual DbSet<MenuEstabelecimentoItem> MenuEstabelecimentoItem { get; set; }
        public virtual DbSet<Meta> Meta { get; set; }
        /// <summary>
        /// Movimento owns an optional one-to-one MovimentoEndereco, which OnModelCreating deletes
        /// together with the Movimento.
        /// </summary>
        public virtual DbSet<Movimento> Movimento { get; set; }
        public virtual DbSet<MovimentoComissao> MovimentoComissao { get; set; }
        public virtual DbSet<MovimentoEndereco> MovimentoEndereco { get; set; }
        public virtual DbSet<MovimentoFormaPagamento> MovimentoFormaPagamento { get; set; }
        public virtual DbSet<MovimentoFormaPagamentoParcela> MovimentoFormaPagamentoParcela { get; set; }
        public virtual DbSet<MovimentoFormaPagamentoTEF> MovimentoFormaPagamentoTEF { get; set; }
        public virtual DbSet<MovimentoItem> MovimentoItem { get; set; }
        public virtual DbSet<MovimentoItemComposicao> MovimentoItemComposicao { get; set; }
        public virtual DbSet<MovimentoItemComplemento> MovimentoItemComplemento { get; set; }
        public virtual DbSet<MovimentoItemComplementoItem> MovimentoItemComplementoItem { get; set; }
        public virtual DbSet<MovimentoItemComplementoItemSubItem> MovimentoItemComplementoItemSubItem { get; set; }
        public virtual DbSet<MovimentoItemGrade> MovimentoItemGrade { get; set; }
        public virtual DbSet<MovimentoItemLote> MovimentoItemLote { get; set; }
        public virtual DbSet<MovimentoMotivo> MovimentoMotivo { get; set; }
        public virtual DbSet<MovimentoLog> MovimentoLog { get; set; }
        public virtual DbSet<MovimentoObjeto> MovimentoObjeto { get; set; }
        public virtual DbSet<MovimentoOrcamento> MovimentoOrcamento { get; set; }
        public virtual DbSet<MovimentoSituacao> MovimentoSituacao { get; set; }
        public virtual DbSet<Orcamento> Orcamento { get; set; }
        public virtual DbSet<OrcamentoFormaPagamento> OrcamentoFormaPagamento { get; set; }
        public virtual DbSet<OrcamentoItem> OrcamentoItem { get; set; }
        public virtual DbSet<OrcamentoItemGrade> OrcamentoItemGrade { get; set; }
        public virtual DbSet<OrcamentoItemLote> OrcamentoItemLote { get; set; }
        public virtual DbSet<OrdemServicoPrioridade> OrdemServicoPrioridade { get; set; }
        public virtual DbSet<OrdemServicoStatus> OrdemServicoStatus { get; set; }
        public virtual DbSet<Promocao> Promocao { get; set; }
        public virtual DbSet<PromocaoEstabelecimento> PromocaoEstabelecimento { get; set; }
        public virtual DbSet<PromocaoItem> PromocaoItem { get; set; }
        public virtual DbSet<PromocaoModalidade> PromocaoModalidade { get; set; }
        public virtual DbSet<Preco> Preco { get; set; }
        public virtual DbSet<PrecoFormaPagamento> PrecoFormaPagamento { get; set; }
        public virtual DbSet<PrecoEstabelecimento> PrecoEstabelecimento { get; set; }
        public virtual DbSet<PrecoUsuario> PrecoUsuario { get; set; }
        public virtual DbSet<Receita> Receita { get; set; }
        public virtual DbSet<ReceitaItem> ReceitaItem { get; set; }
        public virtual DbSet<RegiaoAtendimento> RegiaoAtendimento { get; set; }
        public virtual DbSet<RegraDesconto> RegraDesconto { get; set; }
        public virtual DbSet<RegraDescontoCategoria> RegraDescontoCategoria { get; set; }
        public virtual DbSet<RegraDescontoEstabelecimento> RegraDescontoEstabelecimento { get; set; }
        public virtual DbSet<RegraDescontoItem> RegraDescontoItem { get; set; }
        public virtual DbSet<RegraDescontoColaborador> RegraDescontoColaborador { get; set; }
        public virtual DbSet<RegraDescontoTabela> RegraDescontoTabela { get; set; }
        public virtual DbSet<RegraPromocao> RegraPromocao { get; set; }
        public virtual DbSet<RegraPromocaoCategoria> RegraPromocaoCategoria { get; set; }
        public virtual DbSet<RegraPromocaoDia> RegraPromocaoDia { get; set; }
        public virtual DbSet<RegraPromocaoDiaHorario> RegraPromocaoDiaHorario { get; set; }
        public virtual DbSet<RegraPromocaoEstabelecimento> RegraPromocaoEstabelecimento { get; set; }
        public virtual DbSet<RegraPromocaoFormaPagamento> RegraPromocaoFormaPagamento { get; set; }
        public virtual DbSet<RegraPromocaoItem> RegraPromocaoItem { get; set; }
        public virtual DbSet<RegraPromocaoModalidade> RegraPromocaoModalidade { get; set; }
        public virtual DbSet<RegraPromocaoPessoa> RegraPromocaoPessoa { get; set; }
        public virtual DbSet<RegraPromocaoPromocoes> RegraPromocaoPromocoes { get; set; }
        public virtual DbSet<Romaneio> Romaneio { get; set; }
        public virtual DbSet<RomaneioItem> RomaneioItem { get; set; }
        public virtual DbSet<Secao> Secao { get; set; }
        public virtual DbSet<SubCategoria> SubCategoria { get; set; }
        public virtual DbSet<Tamanho> Tamanho { get; set; }
        public virtual DbSet<Tara> Tara { get; set; }
        public virtual DbSet<TrocaDevolucao> TrocaDevolucao { get; set; }
        public virtual DbSet<TrocaDevolucaoFormaPagamento> TrocaDevolucaoFormaPagamento { get; set; }
        public virtual DbSet<TrocaDevolucaoItem> TrocaDevolucaoItem { get; set; }
        public virtual DbSet<TrocaDevolucaoItemGrade> TrocaDevolucaoItemGrade { get; set; }
        public virtual DbSet<TrocaDevolucaoMotivo> TrocaDevolucaoMotivo { get; set; }
        public virtual DbSet<TrocaDevolucaoMotivoEstabelecimento> TrocaDevolucaoMotivoEstabelecimento { get; set; }
        public virtual DbSet<AtualizaPreco> AtualizaPreco { get; set; }
        public virtual DbSet<AtualizaPrecoItem> AtualizaPrecoItem { get; set; }
        public virtual DbSet<CaixaHistorico> CaixaHistorico { get; set; }
        #endregion MOVIMENTACAO

        #region PATRIMONIO
        /// <summary>
        /// Asset sets, not virtual.
        /// </summary>
        public DbSet<DesativarBem> DesativarBem { get; set; }
        public DbSet<ReativarBem> ReativarBem { get; set; }
        public DbSet<PatrimonioAmbiente> PatrimonioAmbiente { get; set; }
        public DbSet<TransferenciaBem> TransferenciaBem { get; set; }
        #endregion PATRIMONIO

        #region PDV
        /// <summary>
        /// PDV sets, not virtual.
        /// </summary>
        public DbSet<Instalacao> Instalacao { get; set; }
        public DbSet<MalaDireta> MalaDireta { get; set; }
        public DbSet<MensagemFila> MensagemFila { get; set; }
        public DbSet<Parametro> Parametro { get; set; }
        public DbSet<SincronizadorLog> SincronizadorLog { get; set; }
        #endregion PDV

        #region PONTO
        /// <summary>
        /// Time-tracking calendar and working-hours sets.
        /// </summary>
        public virtual DbSet<Feriado> Feriado { get; set; }
        public virtual DbSet<Horario> Horario { get; set; }
        public virtual DbSet<JornadaTrabalho> JornadaTrabalho { get; set; }
        public virtual DbSet<JornadaTrabalhoItem> JornadaTrabalhoItem { get; set; }
        #endregion PONTO

        #region RH
        public virtual DbSet<Organograma> Organograma { get; set; }
        public virtual DbSet<OrganogramaItem> OrganogramaItem { get; set; }
        #endregion RH

        #region SEGURANCA
        /// <summary>
        /// Qualified because Models.Auditoria is also a namespace, used by the audit helpers below.
        /// In single-database mode, the audit rows produced while saving are added to this set and
        /// written by this context.
        /// </summary>
        public virtual DbSet<Seguranca.Auditoria> Auditoria { get; set; }
        public virtual DbSet<Autorizacao> Autorizacao { get; set; }
        public virtual DbSet<Autorizavel> Autorizavel { get; set; }
        /// <summary>
        /// Not virtual, unlike the other security sets.
        /// </summary>
        public DbSet<GrupoPermissao> GrupoPermissao { get; set; }
        public virtual DbSet<GrupoPermissaoEstabelecimento> GrupoPermissaoEstabelecimento { get; set; }
        public virtual DbSet<Log> Log { get; set; }
        public virtual DbSet<Modulo> Modulo { get; set; }
        #endregion SEGURANCA

        #region SPED
        /// <summary>
        /// Fiscal code tables, mapped by convention only.
        /// </summary>
        public virtual DbSet<Cest> Cest { get; set; }
        public virtual DbSet<CFOP> CFOP { get; set; }
        public virtual DbSet<CodigoEnquadramento> CodigoEnquadramento { get; set; }
        public virtual DbSet<GeneroFiscal> GeneroFiscal { get; set; }
        public virtual DbSet<Inventario> Inventario { get; set; }
        public virtual DbSet<InventarioItem> InventarioItem { get; set; }
        public virtual DbSet<NBS> NBS { get; set; }
        public virtual DbSet<NCM> NCM { get; set; }
        public virtual DbSet<SituacaoTributaria> SituacaoTributaria { get; set; }
        public virtual DbSet<IBPT> IBPT { get; set; }
        public virtual DbSet<IBPTImpostos> IBPTImpostos { get; set; }
        #endregion SPED

        /// <summary>
        /// Uses the connection string or database named EntitiesContext. Passing null to
        /// SetInitializer stops EF from creating, migrating or checking the database when the model
        /// is first used, so the existing schema must already match the classes. The 200-second
        /// command timeout applies only to contexts built by this constructor.
        /// </summary>
        public EntitiesContext()
            : base("EntitiesContext")
        {
            Database.SetInitializer<EntitiesContext>(null);
            this.Database.CommandTimeout = 200;
        }

        /// <summary>
        /// Takes a connection string or its name. The initializer is switched off as in the
        /// constructor above. The command timeout is left at the provider's default.
        /// </summary>
        public EntitiesContext(string cnx)
            : base(cnx)
        {
            Database.SetInitializer<EntitiesContext>(null);
        }

        /// <summary>
        /// Static factory that returns a context from the parameterless constructor, with its
        /// 200-second timeout. Each call creates a new, independent context.
        /// </summary>
        public static EntitiesContext Create()
        {
            return new EntitiesContext();
        }

        /// <summary>
        /// Wraps an already built connection. When contextOwnsConnection is true, disposing the
        /// context also disposes the connection. SetInitializer is static per context type, so the
        /// setting made by the other constructors applies here once either of them has run.
        /// </summary>
        public EntitiesContext(DbConnection existingConnection, bool contextOwnsConnection) : base(existingConnection, contextOwnsConnection)
        {
        }

        /// <summary>
        /// Closes and reopens the context's connection, so the connection is open afterwards. When
        /// EF finds a connection already open, it leaves it open after each command instead of
        /// closing it. It therefore stays open until the caller or the context closes it, and
        /// closing it ends any transaction that was running on it.
        /// </summary>
        public void LivrarConexao()
        {
            Database.Connection.Close();
            Database.Connection.Open();
        }

        /// <summary>
        /// Runs once per context type per application domain, and the model built here is cached
        /// for every later EntitiesContext. The pluralizing convention is removed first so tables
        /// take class names. The Identity mapping from the base class is then applied before the
        /// custom relationships and precisions.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            base.OnModelCreating(modelBuilder);

            // Every ItemPreco must belong to a Preco, reached through the navigation named Preco1,
            // so its foreign key can't be null. The cascade-delete convention for required links
            // is still on, so deleting a Preco also deletes its ItemPreco rows.
            modelBuilder.Entity<Preco>()
                    .HasMany(e => e.ItemPreco)
                    .WithRequired(e => e.Preco1);

            #region DBO



            // Each MarketPlaceIntegrarEntregaAposIntegracao has no inverse collection. The foreign
            // key is MarketPlaceIntegrarEntregaAposIntegracaoID; it is optional, since the
            // establishment screens and the sync leave it null when no marketplace is chosen.
            modelBuilder.Entity<Estabelecimento>()
                .HasOptional(a => a.MarketPlaceIntegrarEntregaAposIntegracao).WithMany().HasForeignKey(a => a.MarketPlaceIntegrarEntregaAposIntegracaoID);

            // Each MarketPlace must have an Estabelecimento, set by EstabelecimentoID. WithMany()
            // with no argument means Estabelecimento has no collection of its marketplaces. This
            // link is required while the reverse link above is optional, so a marketplace can
            // exist before any establishment chooses it.
            modelBuilder.Entity<MarketPlace>()
               .HasRequired(a => a.Estabelecimento).WithMany().HasForeignKey(a => a.EstabelecimentoID);


            #endregion DBO

            #region MOVIMENTACAO
            #region MOVIMENTOITEM
            // Each ItemComposicao must belong to an Item, so its key to the item can't be null.
            // Deleting an Item also deletes its composition rows through the cascade-delete
            // convention for required links.
            modelBuilder.Entity<Item>()
                   .HasMany(e => e.ItemComposicao)
                   .WithRequired(e => e.Item);
            #endregion MOVIMENTOITEM
            #endregion MOVIMENTACAO

            #region CONFIGURACAO
            #region PAINELCONTROLE

            // One-to-one: PainelControleGeral can't exist without a PainelControle and, in EF6's
            // shared-primary-key mapping, takes its key from the panel. WillCascadeOnDelete
            // removes it with the panel. The seven blocks below repeat this pattern for the other
            // sub-panels.
            modelBuilder.Entity<PainelControle>()
             .HasOptional(e => e.PainelControleGeral)
             .WithRequired(e => e.PainelControle)
             .WillCascadeOnDelete();

            modelBuilder.Entity<PainelControle>()
              .HasOptional(e => e.PainelControleContrato)
              .WithRequired(e => e.PainelControle)
              .WillCascadeOnDelete();

            modelBuilder.Entity<PainelControle>()
              .HasOptional(e => e.PainelControleFiscal)
              .WithRequired(e => e.PainelControle)
              .WillCascadeOnDelete();

            modelBuilder.Entity<PainelControle>()
              .HasOptional(e => e.PainelControleFinanceiro)
              .WithRequired(e => e.PainelControle)
              .WillCascadeOnDelete();

            // Same pattern for PainelControleGerencia: deleting a panel also deletes its Gerencia
            // row.
            modelBuilder.Entity<PainelControle>()
              .HasOptional(e => e.PainelControleGerencia)
              .WithRequired(e => e.PainelControle)
              .WillCascadeOnDelete();

            modelBuilder.Entity<PainelControle>()
              .HasOptional(e => e.PainelControleManufatura)
              .WithRequired(e => e.PainelControle)
              .WillCascadeOnDelete();

            // Same pattern for PainelControleMovimentacao, deleted together with its panel.
            modelBuilder.Entity<PainelControle>()
              .HasOptional(e => e.PainelControleMovimentacao)
              .WithRequired(e => e.PainelControle)
              .WillCascadeOnDelete();

            modelBuilder.Entity<PainelControle>()
              .HasOptional(e => e.PainelControlePonto)
              .WithRequired(e => e.PainelControle)
              .WillCascadeOnDelete();
            #endregion PAINELCONTROLE
            #endregion CONFIGURACAO

            #region MOVIMENTACAO

            #region MOVIMENTO

            // MovimentoEndereco shares the key of its Movimento, must have one, and is deleted
            // with it. A Movimento without an address is allowed.
            modelBuilder.Entity<Movimento>()
            .HasOptional(e => e.MovimentoEndereco)
            .WithRequired(e => e.Movimento)
            .WillCascadeOnDelete();

            #endregion MOVIMENTO

            #region MOVIMENTOITEM
            // decimal(18,10) keeps 8 digits before the point and 10 after. A unit value such as
            // 0.0012345678 is stored whole, but 100,000,000 or more doesn't fit. Without this
            // setting EF6's default of decimal(18,2) would apply.
            modelBuilder.Entity<MovimentoItem>().Property(x => x.Valor).HasPrecision(18, 10);
            // Quantity and conversion factor keep four decimals, for example 1.2345, with up to 14
            // digits before the point.
            modelBuilder.Entity<MovimentoItem>().Property(x => x.Qde).HasPrecision(18, 4);
            modelBuilder.Entity<MovimentoItem>().Property(x => x.Fator).HasPrecision(18, 4);
            #endregion MOVIMENTOITEM
            #region MOVIMENTOITEMCOMPLEMENTOITEM
            // Four decimals for a complement item's quantity, matching MovimentoItem.Qde.
            modelBuilder.Entity<MovimentoItemComplementoItem>().Property(x => x.Qtde).HasPrecision(18, 4);
            #endregion MOVIMENTOITEMCOMPLEMENTOITEM
            #endregion MOVIMENTACAO

            #region FISCAL
            #region DOCUMENTOITEM
            // Same split as MovimentoItem: price to ten decimals, quantity and factor to four, so
            // amounts copied between the two keep their digits.
            modelBuilder.Entity<DocumentoItem>().Property(x => x.Preco).HasPrecision(18, 10);
            modelBuilder.Entity<DocumentoItem>().Property(x => x.Quantidade).HasPrecision(18, 4);
            modelBuilder.Entity<DocumentoItem>().Property(x => x.Fator).HasPrecision(18, 4);
            #endregion DOCUMENTOITEM
            #endregion FISCAL

            #region FINANCEIRO
            #region ITEMESTOQUE
            // Both stock quantities, Qtde and Qtde1, keep four decimals.
            modelBuilder.Entity<ItemEstoque>().Property(x => x.Qtde).HasPrecision(18, 4);
            modelBuilder.Entity<ItemEstoque>().Property(x => x.Qtde1).HasPrecision(18, 4);
            #endregion ITEMESTOQUE
            #endregion FINANCEIRO
            #region MOVIMENTACAO
            #region ITEM
            // Prices here keep only four decimals, while MovimentoItem.Valor keeps ten. A price of
            // 2.123456 is therefore stored with only its first four decimal places.
            modelBuilder.Entity<ItemPreco>().Property(x => x.PrecoMinimo).HasPrecision(18, 4);
            modelBuilder.Entity<ItemPreco>().Property(x => x.Preco).HasPrecision(18, 4);
            #endregion ITEM
            #region ITEMCOMPLEMENTOPRODUTO
            // Four decimals for the stock factor of a complement product.
            modelBuilder.Entity<ItemComplementoProduto>().Property(x => x.EstoqueFator).HasPrecision(18, 4);
            #endregion ITEMCOMPLEMENTOPRODUTO
            #region ESTOQUE
            // Stock movement quantity and factor keep four decimals, like MovimentoItem.
            modelBuilder.Entity<Movimentacao.Estoque>().Property(x => x.Qde).HasPrecision(18, 4);
            modelBuilder.Entity<Movimentacao.Estoque>().Property(x => x.Fator).HasPrecision(18, 4);
            #endregion ESTOQUE
            #region TARA
            // decimal(5,4) leaves a single digit before the point. The largest Peso that fits is
            // 9.9999, and a tare of 10 or more can't be stored.
            modelBuilder.Entity<Tara>().Property(x => x.Peso).HasPrecision(5, 4);
            #endregion TARA
            #endregion MOVIMENTACAO

            #region MOVIMENTOITEMCOMPLEMENTOITEM
            // Each MovimentoItemComposicao must belong to a MovimentoItemComplementoItem. The
            // cascade convention for required links deletes the composition rows with their
            // parent.
            modelBuilder.Entity<MovimentoItemComplementoItem>()
                    .HasMany(e => e.MovimentoItemComposicao)
                    .WithRequired(e => e.MovimentoItemComplementoItem);
            #endregion MOVIMENTOITEMCOMPLEMENTOITEM

            #region GERENCIA
            #region AEB
            #region PEDIDOITEM
            // Order item value to ten decimals; requested and actual quantities to four.
            modelBuilder.Entity<PedidoItem>().Property(x => x.Valor).HasPrecision(18, 10);
            modelBuilder.Entity<PedidoItem>().Property(x => x.Qde).HasPrecision(18, 4);
            modelBuilder.Entity<PedidoItem>().Property(x => x.QdeSolicitada).HasPrecision(18, 4);
            #endregion PEDIDOITEM
            #region PEDIDOITEMCOMPLEMENTO
            // Complement quantity keeps ten decimals, more than the four kept by PedidoItem.Qde.
            modelBuilder.Entity<PedidoItemComplemento>().Property(x => x.Qde).HasPrecision(18, 10);
            #endregion PEDIDOITEMCOMPLEMENTO
            #region COMANDA
            // Commission value keeps ten decimals.
            modelBuilder.Entity<Comanda>().Property(x => x.ComissaoValor).HasPrecision(18, 10);
            #endregion COMANDA
            #region PEDIDOITEMEXCLUSAO
            // Quantity removed from an order item, to four decimals.
            modelBuilder.Entity<PedidoItemExclusao>().Property(x => x.Qde).HasPrecision(18, 4);
            #endregion PEDIDOITEMEXCLUSAO
            #region PEDIDOITEMTRANSFERENCIA
            // Quantity moved between orders, to four decimals.
            modelBuilder.Entity<PedidoItemTransferencia>().Property(x => x.Qde).HasPrecision(18, 4);
            #endregion PEDIDOITEMTRANSFERENCIA
            #endregion AEB
            #endregion GERENCIA

            #region MOVIMENTACAO
            #region ITEM
            // All eight cost columns keep ten decimals and up to 8 digits before the point, so the
            // largest cost that fits is 99,999,999.9999999999.
            modelBuilder.Entity<Item>().Property(x => x.Custo).HasPrecision(18, 10);
            modelBuilder.Entity<Item>().Property(x => x.CustoCompra).HasPrecision(18, 10);
            modelBuilder.Entity<Item>().Property(x => x.CustoFrete).HasPrecision(18, 10);
            modelBuilder.Entity<Item>().Property(x => x.CustoSeguro).HasPrecision(18, 10);
            modelBuilder.Entity<Item>().Property(x => x.CustoIPI).HasPrecision(18, 10);
            modelBuilder.Entity<Item>().Property(x => x.CustoICMS).HasPrecision(18, 10);
            modelBuilder.Entity<Item>().Property(x => x.CustoDesconto).HasPrecision(18, 10);
            modelBuilder.Entity<Item>().Property(x => x.CustoTotal).HasPrecision(18, 10);
            #endregion ITEM
            #region ITEMCOMPOSICAO
            // Composition quantity and costs keep ten decimals, so a fraction such as 1/3 is
            // stored as 0.3333333333.
            modelBuilder.Entity<ItemComposicao>().Property(x => x.Qtde).HasPrecision(18, 10);
            modelBuilder.Entity<ItemComposicao>().Property(x => x.Custo).HasPrecision(18, 10);
            modelBuilder.Entity<ItemComposicao>().Property(x => x.CustoTotal).HasPrecision(18, 10);
            #endregion
            #region ITEMCUSTO
            // Cost history columns use the same ten-decimal precision as the matching Item costs,
            // so values copied between them keep all their digits.
            modelBuilder.Entity<ItemCusto>().Property(x => x.Valor).HasPrecision(18, 10);
            modelBuilder.Entity<ItemCusto>().Property(x => x.CustoCompra).HasPrecision(18, 10);
            modelBuilder.Entity<ItemCusto>().Property(x => x.CustoFrete).HasPrecision(18, 10);
            modelBuilder.Entity<ItemCusto>().Property(x => x.CustoSeguro).HasPrecision(18, 10);
            modelBuilder.Entity<ItemCusto>().Property(x => x.CustoIPI).HasPrecision(18, 10);
            modelBuilder.Entity<ItemCusto>().Property(x => x.CustoICMS).HasPrecision(18, 10);
            modelBuilder.Entity<ItemCusto>().Property(x => x.CustoTotal).HasPrecision(18, 10);
            modelBuilder.Entity<ItemCusto>().Property(x => x.CustoAnterior).HasPrecision(18, 10);
            modelBuilder.Entity<ItemCusto>().Property(x => x.CustoDesconto).HasPrecision(18, 10);
            #endregion ITEMCUSTO
            #endregion MOVIMENTACAO

            #region FINANCEIRO
            #region PLANOCONTA
            // Optional counterpart account: a PlanoConta may point to any PlanoConta, possibly
            // itself; the import and the repository leave it null when none is chosen. There is no
            // inverse collection.
            modelBuilder.Entity<PlanoConta>()
                  .HasOptional(h => h.PlanoContaContrapartida)
                  .WithMany()
                  .HasForeignKey(h => h.PlanoContaContrapartidaID);
            #endregion PLANOCONTA
            #endregion FINANCEIRO
            #region CONFIGURACAO
            #region DISPOSITIVO
            // Optional self-reference: a Dispositivo may point to another Dispositivo, or itself,
            // through FinalizarVendaAutomaticoDispositivoID; the repository leaves it null when none
            // finishes its sales automatically.
            modelBuilder.Entity<Dispositivo>()
                  .HasOptional(h => h.FinalizarVendaAutomaticoDispositivo)
                  .WithMany()
                  .HasForeignKey(h => h.FinalizarVendaAutomaticoDispositivoID);
            #endregion DISPOSITIVO


            #endregion CONFIGURACAO

            #region MOVIMENTACAO

            #region  ITEMMEDIDA

            // Unit-of-measure factor keeps ten decimals, unlike MovimentoItem.Fator with four. For
            // example, 1/12 is stored as 0.0833333333.
            modelBuilder.Entity<ItemMedida>().Property(x => x.Fator).HasPrecision(18, 10);

            #endregion  ITEMMEDIDA

            #endregion MOVIMENTACAO

            #region MANUFATURA

            #region MODELOORDEMPRODUCAOITEM
            // Template quantity to ten decimals.
            modelBuilder.Entity<ModeloOrdemProducaoItem>().Property(x => x.Qde).HasPrecision(18, 10);
            #endregion MODELOORDEMPRODUCAOITEM
            #region ORDEMPRODUCAOITEM
            // Production order cost, quantities and yield all keep ten decimals.
            modelBuilder.Entity<OrdemProducaoItem>().Property(x => x.Custo).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoItem>().Property(x => x.QdePlanejada).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoItem>().Property(x => x.QdeConcluida).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoItem>().Property(x => x.QdeRecusada).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoItem>().Property(x => x.QdeBaixada).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoItem>().Property(x => x.QdeAdicionada).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoItem>().Property(x => x.QdePerda).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoItem>().Property(x => x.Rendimento).HasPrecision(18, 10);
            #endregion ORDEMPRODUCAOITEM
            #region ORDEMPRODUCAOMATERIAPRIMA
            // Raw-material quantities of a production order keep ten decimals, matching
            // OrdemProducaoItem.
            modelBuilder.Entity<OrdemProducaoMateriaPrima>().Property(x => x.QdeAdicionada).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoMateriaPrima>().Property(x => x.QdeBaixada).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoMateriaPrima>().Property(x => x.QdeDiminuida).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoMateriaPrima>().Property(x => x.QdeFinalizada).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoMateriaPrima>().Property(x => x.QdePerda).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoMateriaPrima>().Property(x => x.QdePlanejada).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoMateriaPrima>().Property(x => x.QdeRecusada).HasPrecision(18, 10);
            modelBuilder.Entity<OrdemProducaoMateriaPrima>().Property(x => x.QdeRendimento).HasPrecision(18, 10);

            #endregion ORDEMPRODUCAOMATERIAPRIMA
            #endregion MANUFATURA

            #region MOVIMENTACAO
            #region COLETAGEMITEM
            // decimal(18,8): up to 10 digits before the point and 8 after, for entry, additional,
            // returned and realized quantities.
            modelBuilder.Entity<ColetagemItem>().Property(x => x.Entrada).HasPrecision(18, 8);
            modelBuilder.Entity<ColetagemItem>().Property(x => x.Adicional).HasPrecision(18, 8);
            modelBuilder.Entity<ColetagemItem>().Property(x => x.Devolucao).HasPrecision(18, 8);
            modelBuilder.Entity<ColetagemItem>().Property(x => x.Realizado).HasPrecision(18, 8);
            #endregion COLETAGEMITEM
            #region COLETAGEMADICIONAL
            // Same eight-decimal precision for additional collection quantities.
            modelBuilder.Entity<ColetagemAdicional>().Property(x => x.Quantidade).HasPrecision(18, 8);
            #endregion COLETAGEMADICIONAL
            #endregion MOVIMENTACAO
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Reloads every tracked entry from the database and detaches entries that were never
        /// saved, discarding unsaved in-memory changes.
        /// This costs one query per tracked entity.
        /// </summary>
        public void ReloadContext()
        {
            // ToList takes a snapshot because changing entry states while enumerating the tracker
            // would alter the collection being read. Added entries have no database row to reload,
            // so they are detached instead. Reload issues one query per entry and overwrites
            // current and original values, and that includes entries marked Deleted.
            foreach (var entity in this.ChangeTracker.Entries().ToList())
            {
                if (entity.State == EntityState.Added)
                    entity.State = EntityState.Detached;
                else
                    entity.Reload();
            }
        }

        /// <summary>
        /// Saves through the SaveChanges override below, so added and modified entries are stamped
        /// from whatever CurrentUser holds, and no audit rows are written. Errors reach the caller
        /// as a plain Exception whose message comes from the helper methods below.
        /// </summary>
        public void Save()
        {
            try
            {
                this.SaveChanges();
            }
            catch (DbEntityValidationException e)
            {
                DbEntityValidationException(e);
            }
            catch (DbUpdateException e)
            {
                DbUpdateException(e);
            }
        }

        /// <summary>
        /// Audited save with stamping. In single-database mode, audit rows for edits and deletions
        /// are added to this context before GetInclusoes runs, so they appear in the inclusion list
        /// too. Example: a caller inserts 3 rows and nothing is modified. The first save writes the
        /// 3 rows, and AuditarInclusoes adds up to 3 audit rows. The final save writes and returns
        /// those 3, not the caller's rows.
        /// </summary>
        public int SaveChanges(object usuario)
        {
            try
            {
                // A non-Usuario argument throws InvalidCastException here. A null argument passes
                // the cast and then fails at the Email check. Neither is caught by the handlers
                // below, which only take EF's save exceptions.
                CurrentUser = (Usuario)usuario;
                // Stamping comes before auditing and before either save, so the first save already
                // writes the filled dates, GUIDs and ids.
                PreencheInclusaoEdicaoGuid(CurrentUser);
                // A user whose Email equals this fixed address skips all auditing, and their
                // changes go out in the single save at the end.
                if (CurrentUser.Email != "todos@empresa.example")
                {
                    //Auditar antes da alteração
                    this.AuditarAlteracoes();


                    //Auditar para rodar o identity
                    var inclusoes = GetInclusoes();
                    // First save: writes the caller's changes so that EF copies database-generated
                    // keys back into the added entities before they are audited. Its row count is
                    // discarded.
                    base.SaveChanges();


                    //Auditar inclusões
                    AuditarInclusoes(inclusoes);
                }

                // Writes whatever the audit step added to this context or, when auditing is
                // skipped, the caller's changes. Only this count is returned.
                return base.SaveChanges();
            }
            catch (DbEntityValidationException e)
            {
                // The helper always throws, so 0 is never actually returned. The caller gets a
                // plain Exception listing the failed fields.
                DbEntityValidationException(e);
                return 0;
            }
            catch (DbUpdateException e)
            {
                // The helper always throws a plain Exception built from the database error.
                DbUpdateException(e);
                return 0;
            }
        }

        /// <summary>
        /// Builds one Inclusao audit for each entry that was Added before the first save; by now
        /// those entries hold their database keys. In multi-tenant mode the rows are converted with
        /// DePara and saved at once through a separate audit context. Otherwise they are added to
        /// this context's Auditoria set and written by the caller's second save. Any exception is
        /// swallowed, so the caller's data save stands without audit rows.
        /// </summary>
        private void AuditarInclusoes(IEnumerable<DbEntityEntry> addedEntries)
        {
            try
            {
                var ent = new EntitiesContext();

                //Auditoria
                var ListaAuditoria = new List<Seguranca.Auditoria>();

                foreach (var entry in addedEntries)
                {
                    // A new LogAuditor is created for each entry and disposed at the end of that
                    // iteration.
                    using (Models.Auditoria.LogAuditor l = new Models.Auditoria.LogAuditor(entry))
                    {
                        Seguranca.Auditoria Auditoria = l.CriarAuditoria(CurrentUser, AuditoriaTipo.Inclusao, this);
                        // Rows with an empty Descricao are dropped. A null Descricao is not equal
                        // to the empty string, so such a row is kept.
                        if (Auditoria != null && Auditoria.Descricao != string.Empty)
                        {
                            ListaAuditoria.Add(Auditoria);
                        }
                    }
                }

                // The setting is read on every call, and a missing key means single-database mode.
                // A value that Convert.ToBoolean can't parse throws, the catch below swallows it,
                // and no inclusion audits are written.
                if (ConfigurationManager.AppSettings["multiTenant"] != null && System.Convert.ToBoolean(ConfigurationManager.AppSettings["multiTenant"]))
                {
                    // The audit connection is derived from the EntitiesContext connection string
                    // by GetConexao, so audit rows go to a separate store.
                    var contextoAuditoria = new Models.Auditoria.EntitiesAuditoriaContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Auditoria"));
                    foreach (var audit in ListaAuditoria)
                    {
                        // DePara turns each audit row, together with the current user, into the
                        // row added to the audit context's set.
                        contextoAuditoria.Auditoria.Add(contextoAuditoria.DePara(audit, CurrentUser));
                    }

                    // Saved at once, separately from the caller's data. If it fails, the catch
                    // discards the error and the audit rows are lost.
                    contextoAuditoria.SaveChanges();
                }
                else
                {
                    // Single-database mode: the rows are only added here, and the caller's
                    // following base.SaveChanges writes them.
                    this.Auditoria.AddRange(ListaAuditoria);
                    ent.SaveChanges();
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Must run before the first save, while entries are still Modified or Deleted and still
        /// hold their original values. After saving, modified entries become Unchanged and deleted
        /// ones leave the tracker. When nothing changed but CurrentUser carries Auditoria text, a
        /// single simple audit is recorded instead. Exceptions are swallowed, as in
        /// AuditarInclusoes.
        /// </summary>
        private void AuditarAlteracoes()
        {
            try
            {


                var ent = new EntitiesContext();

                //Auditoria
                var ListaAuditoria = new List<Seguranca.Auditoria>();

                // get the changed entries
                var addedEntries = this.ChangeTracker.Entries().Where(p => p.State == EntityState.Modified || p.State == EntityState.Deleted);
                // addedEntries is a deferred query over the tracker, so it is evaluated here and
                // again at the Any check below. Despite its name, it holds modified and deleted
                // entries. Nothing is tracked or changed in between, so both evaluations see the
                // same entries.
                foreach (var entry in addedEntries)
                {

                    using (Models.Auditoria.LogAuditor l = new Models.Auditoria.LogAuditor(entry))
                    {
                        // Deleted entries are audited as Exclusao, modified ones as Edicao.
                        Seguranca.Auditoria Auditoria = l.CriarAuditoria(CurrentUser, entry.State == EntityState.Deleted ? AuditoriaTipo.Exclusao : AuditoriaTipo.Edicao, this);
                        if (Auditoria != null && Auditoria.Descricao != string.Empty)
                        {
                            ListaAuditoria.Add(Auditoria);
                        }
                    }
                }

                // Audita alterações na tabela de permissões relacionais
                if (!string.IsNullOrEmpty(CurrentUser.Auditoria))
                {
                    // The simple audit is written only when no entity is modified or deleted. If
                    // entities did change, the user's Auditoria text is not used here.
                    if (addedEntries == null || !addedEntries.Any())
                    {
                        using (Models.Auditoria.LogAuditor l = new Models.Auditoria.LogAuditor())
                        {
                            // Built from the user alone, with no entry, as an Edicao audit.
                            Seguranca.Auditoria Auditoria = l.CriarAuditoriaSimples(CurrentUser, AuditoriaTipo.Edicao);
                            if (Auditoria != null && Auditoria.Descricao != string.Empty)
                            {
                                ListaAuditoria.Add(Auditoria);
                            }
                        }
                    }
                }

                // Nothing is written when no audit row was produced.
                if (ListaAuditoria.Any())
                {

                    // Same branching as in AuditarInclusoes: in multi-tenant mode the rows go to
                    // the separate audit store at once.
                    if (ConfigurationManager.AppSettings["multiTenant"] != null && System.Convert.ToBoolean(ConfigurationManager.AppSettings["multiTenant"]))
                    {
                        var contextoAuditoria = new Models.Auditoria.EntitiesAuditoriaContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Auditoria"));
                        foreach (var audit in ListaAuditoria)
                        {
                            contextoAuditoria.Auditoria.Add(contextoAuditoria.DePara(audit, CurrentUser));
                        }

                        contextoAuditoria.SaveChanges();
                    }
                    else
                    {
                        // Rows added here are still Added when the caller runs GetInclusoes, so
                        // they are saved by the first save and also passed on to AuditarInclusoes.
                        this.Auditoria.AddRange(ListaAuditoria);
                        ent.SaveChanges();
                    }
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// ToList takes the snapshot now. After the next save these entries become Unchanged, so a
        /// deferred query would then return nothing.
        /// </summary>
        private IEnumerable<DbEntityEntry> GetInclusoes()
        {
            return this.ChangeTracker.Entries()
                .Where(p => p.State == EntityState.Added)
                .ToList();
        }

        /// <summary>
        /// Turns a DbUpdateException into a plain Exception with a readable message. It always
        /// throws, so callers' "return 0" after it is never reached. SQL Server's error numbers are
        /// read from a SqlException; another provider's error (PostgreSQL's) falls through to its
        /// own message.
        /// </summary>
        public void DbUpdateException(DbUpdateException e)
        {
            // This reads two levels of inner exception. If there is no first-level inner
            // exception, this line throws a NullReferenceException. If there is exactly one level,
            // its full ToString, stack trace included, becomes the message.
            if (e.InnerException.InnerException == null)
                throw new Exception(e.InnerException.ToString());

            // The cast yields null for anything other than a SqlException, so no case matches and
            // control falls through to the end. SQL Server error 547 is a constraint conflict such
            // as a foreign key. 2601 is a duplicate key in a unique index, and 2627 is a
            // primary-key or unique-constraint violation; the last two share one message.
            switch ((e.InnerException.InnerException as System.Data.SqlClient.SqlException)?.Number)
            {
                case 547:
                    throw new Exception("Chave Estrangeira " + ((System.Data.SqlClient.SqlException)e.InnerException.InnerException).Message);
                case 2601:
                case 2627:
                    throw new Exception("Chave Primária" + ((System.Data.SqlClient.SqlException)e.InnerException.InnerException).Message);
            }

            // For other errors, the message of the exception two levels down is thrown. That inner
            // exception is known to exist by this point.
            if (e.InnerException != null && e.InnerException.InnerException != null)
                throw new Exception(e.InnerException.InnerException.Message);
            else
                throw new Exception(e.Message);
        }

        /// <summary>
        /// Flattens each validation failure of each entity into one line of the form "Campo:
        /// &lt;property&gt; Erro: &lt;message&gt;"; two failures give two lines. It always throws,
        /// keeping the original exception as inner so EntityValidationErrors stay reachable.
        /// </summary>
        public void DbEntityValidationException(DbEntityValidationException e)
        {
            foreach (var eve in e.EntityValidationErrors)
            {
                foreach (var ve in eve.ValidationErrors)
                {
                    // Appended to the field, so the message includes any text collected earlier on
                    // this context.
                    errorMessage += string.Format("Campo: {0} Erro: {1}", ve.PropertyName, ve.ErrorMessage) + Environment.NewLine;
                }
            }

            throw new Exception(errorMessage, e);
        }


        /// <summary>
        /// Plain save with stamping but no auditing. It is also what Save calls. Validation and
        /// update errors are rethrown as plain Exceptions by the helpers below.
        /// </summary>
        public override int SaveChanges()
        {
            try
            {
                // CurrentUser may be null here. Dates and GUIDs are still filled, but EmpresaID
                // and EstabelecimentoID are left as they are.
                PreencheInclusaoEdicaoGuid(CurrentUser);

                // base.SaveChanges skips this override, so stamping runs once per call.
                return base.SaveChanges();
            }
            catch (DbEntityValidationException e)
            {
                DbEntityValidationException(e);
                return 0;
            }
            catch (DbUpdateException e)
            {
                DbUpdateException(e);
                return 0;
            }
        }

        /// <summary>
        /// Saves with no stamping and no auditing. Added entities must already carry their dates,
        /// GUIDs and ids. Errors are converted the same way as in the other save methods.
        /// </summary>
        public int SaveChangesBasic()
        {
            try
            {
                return base.SaveChanges();
            }
            catch (DbEntityValidationException e)
            {
                DbEntityValidationException(e);
                return 0;
            }
            catch (DbUpdateException e)
            {
                DbUpdateException(e);
                return 0;
            }
        }



        /// <summary>
        /// Same audited flow as SaveChanges(object), but without stamping: Inclusao, Edicao, GUID,
        /// EmpresaID and EstabelecimentoID are saved as the caller set them. A user with the fixed
        /// Email again skips auditing. As there, a null or non-Usuario argument throws before any
        /// save.
        /// </summary>
        public int SaveChangesBasicAuditoria(object usuario)
        {
            try
            {
                CurrentUser = (Usuario)usuario;

                if (CurrentUser.Email != "todos@empresa.example")
                {
                    //Auditar antes da alteração
                    this.AuditarAlteracoes();


                    //Auditar para rodar o identity
                    var inclusoes = GetInclusoes();
                    base.SaveChanges();


                    //Auditar inclusões
                    AuditarInclusoes(inclusoes);
                }


                return base.SaveChanges();
            }
            catch (DbEntityValidationException e)
            {
                DbEntityValidationException(e);
                return 0;
            }
            catch (DbUpdateException e)
            {
                DbUpdateException(e);
                return 0;
            }
        }

        /// <summary>
        /// Each property is looked up by name in its own try block. entry.Property throws for an
        /// entity that lacks that property, the empty catch skips it, and the other properties are
        /// still handled. now is read once, so every entry stamped in one call gets the same
        /// timestamp.
        /// </summary>
        private void PreencheInclusaoEdicaoGuid(Usuario user)
        {
            var now = DateTime.Now;
            foreach (var entry in this.ChangeTracker.Entries().Where(e => e.State == EntityState.Added))
            {
                #region Inclusão
                try
                {
                    var Inclusao = entry.Property("Inclusao");
                    // Convert.ToDateTime returns DateTime.MinValue for null, so both a null and an
                    // unset date count as unset. A date the caller already set is kept.
                    if (Convert.ToDateTime(Inclusao.CurrentValue) == DateTime.MinValue)
                    {
                        Inclusao.CurrentValue = now;
                    }
                }
                catch
                {
                }
                #endregion Inclusão

                #region Edição
                try
                {
                    var Edicao = entry.Property("Edicao");
                    // On insert, Edicao follows the same rule, so a new row's Edicao equals its
                    // Inclusao unless the caller set it.
                    if (Convert.ToDateTime(Edicao.CurrentValue) == DateTime.MinValue)
                    {
                        Edicao.CurrentValue = now;
                    }
                }
                catch
                {
                }
                #endregion Edição

                #region GUID
                try
                {
                    var GUID = entry.Property("GUID");
                    // Unboxing a null GUID throws and is swallowed, so a nullable GUID left null
                    // stays null. Only Guid.Empty is replaced.
                    if ((Guid)(GUID.CurrentValue) == Guid.Empty)
                    {
                        GUID.CurrentValue = Guid.NewGuid();
                    }
                }
                catch
                {
                }
                #endregion GUID

                #region EmpresaID
                try
                {
                    var EmpresaID = entry.Property("EmpresaID");
                    // Filled only when a user is known, and both null and 0 count as unset. The
                    // cast needs an int, so an EmpresaID of another type throws and is skipped.
                    // Example: with a user EmpresaID of 5, a new row holding 0 gets 5, while a row
                    // holding 7 keeps 7.
                    if (user != null)
                    {
                        if (EmpresaID.CurrentValue == null || (int)EmpresaID.CurrentValue == 0)
                        {
                            EmpresaID.CurrentValue = user.EmpresaID;
                        }
                    }
                }
                catch
                {
                }
                #endregion EmpresaID

                #region EstabelecimentoID
                try
                {
                    var EstabelecimentoID = entry.Property("EstabelecimentoID");
                    // Unlike EmpresaID, only 0 is replaced: a null EstabelecimentoID stays null
                    // because the non-null check comes first. The cast needs a long. Example: with
                    // a user EstabelecimentoID of 12, a row holding 0 gets 12, and a row holding
                    // null stays null.
                    if (user != null && EstabelecimentoID.CurrentValue != null && (long)EstabelecimentoID.CurrentValue == 0)
                    {
                        EstabelecimentoID.CurrentValue = user.EstabelecimentoID;
                    }
                }
                catch
                {
                }
                #endregion EstabelecimentoID
            }

            // For modified entries, Edicao is always overwritten with now, even if the caller set
            // it. Inclusao and GUID are left untouched.
            foreach (var entry in this.ChangeTracker.Entries().Where(e => e.State == EntityState.Modified))
            {
                #region Edição
                try
                {
                    var Edicao = entry.Property("Edicao");
                    // Setting the current value marks Edicao as modified, so it is included in the
                    // UPDATE.
                    Edicao.CurrentValue = now;
                }
                catch
                {
                }
                #endregion Edição

                #region EmpresaID
                try
                {
                    var EmpresaID = entry.Property("EmpresaID");
                    if (user != null)
                    {
                        // Same rule as on insert: null or 0 takes the user's company, and any
                        // other value is kept.
                        if (EmpresaID.CurrentValue == null || (int)EmpresaID.CurrentValue == 0)
                        {
                            EmpresaID.CurrentValue = user.EmpresaID;
                        }
                    }
                }
                catch
                {
                }
                #endregion EmpresaID

                #region EstabelecimentoID
                try
                {
                    var EstabelecimentoID = entry.Property("EstabelecimentoID");
                    // Same rule as on insert: only 0 takes the user's establishment, and null
                    // stays null.
                    if (user != null && EstabelecimentoID.CurrentValue != null && (long)EstabelecimentoID.CurrentValue == 0)
                    {
                        EstabelecimentoID.CurrentValue = user.EstabelecimentoID;
                    }
                }
                catch
                {
                }
                #endregion EstabelecimentoID
            }
        }
    }
}
