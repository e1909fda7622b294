/*
 * Gives callers one object through which they reach a large set of repository classes that all
 * work against one EntitiesContext, and through which they save and release that context. Each
 * typed property builds its repository on first read, passing the current context, and keeps it in
 * a private field, so later reads return the same object; Generic<T> does the same for
 * GenericRepository<T> through a dictionary keyed by type name. Because repositories built here
 * share one context (unless InstanceContext replaced it between reads), changes staged through any
 * of them are written together by Save, Save(object) or SaveBasic. The usuario and grupo permissao
 * repositories are only supplied through the three-argument constructor and are never built here.
 * Dispose disposes the context, so repositories taken from this object belong to its lifetime.
 */
using Repository.Configuracao;
using Repository.dbo;
using Repository.GP;
using Repository.Gerencia;
using Repository.Gerenciador;
using Repository.Manufatura;
using Repository.Movimentacao;
using Repository.Patrimonio;
using Repository.Pdv;
using Repository.Ponto;
using Repository.RH;
using Repository.Seguranca;
using Repository.Sped;
using System;
using System.Collections.Generic;
using EntitiesContext = Models.EntitiesContext;
using DFEInutilizarRepository = Repository.Fiscal.DFEInutilizarRepository;
using AreaRepository = Repository.Delivery.AreaRepository;
using AreaExclusaoRepository = Repository.Delivery.AreaExclusaoRepository;
using HorarioFuncionamentoRepository = Repository.Delivery.HorarioFuncionamentoRepository;
using MetaProjecaoRepository = Repository.Delivery.MetaProjecaoRepository;
using PublicacaoRepository = Repository.Delivery.PublicacaoRepository;
using TaxaEntregaRepository = Repository.Delivery.TaxaEntregaRepository;
using TaxaEntregaDistanciaRepository = Repository.Delivery.TaxaEntregaDistanciaRepository;
using TaxaEntregaDiferenciadaRepository = Repository.Delivery.TaxaEntregaDiferenciadaRepository;
using EmpresaConfiguracaoRepository = Repository.Empresa.EmpresaConfiguracaoRepository;
using AcertoAjusteRepository = Repository.Estoque.AcertoAjusteRepository;
using AcertoAjusteMotivoRepository = Repository.Estoque.AcertoAjusteMotivoRepository;
using BalancoRepository = Repository.Estoque.BalancoRepository;
using CotacaoCompraRepository = Repository.Estoque.CotacaoCompraRepository;
using EncerramentoRepository = Repository.Estoque.EncerramentoRepository;
using PedidoCompraRepository = Repository.Estoque.PedidoCompraRepository;
using SetorRepository = Repository.Estoque.SetorRepository;
using SolicitacaoCompraRepository = Repository.Estoque.SolicitacaoCompraRepository;
using TransferenciaEstoqueRepository = Repository.Estoque.TransferenciaEstoqueRepository;
using TransferenciaEstoqueRepositoryItem = Repository.Estoque.TransferenciaEstoqueRepositoryItem;
using FechamentoRepository = Repository.Estoque.FechamentoRepository;
using FechamentoItemRepository = Repository.Estoque.FechamentoItemRepository;
using ContagemRepository = Repository.Estoque.ContagemRepository;
using EventoRepository = Repository.Evento.EventoRepository;
using BoletoArquivoRemessaRepository = Repository.Financeiro.BoletoArquivoRemessaRepository;
using BoletoRepository = Repository.Financeiro.BoletoRepository;
using BoletoItemRepository = Repository.Financeiro.BoletoItemRepository;
using CartaoCreditoRepository = Repository.Financeiro.CartaoCreditoRepository;
using CartaoCreditoFaturaRepository = Repository.Financeiro.CartaoCreditoFaturaRepository;
using CentroResultadoRepository = Repository.Financeiro.CentroResultadoRepository;
using ComissaoRepository = Repository.Financeiro.ComissaoRepository;
using ComissaoFechamentoRepository = Repository.Financeiro.ComissaoFechamentoRepository;
using ConciliacaoFinanceiraRepository = Repository.Financeiro.ConciliacaoFinanceiraRepository;
using CondicaoPagamentoRepository = Repository.Financeiro.CondicaoPagamentoRepository;
using ConferenciaRepository = Repository.Financeiro.ConferenciaRepository;
using ContaRepository = Repository.Financeiro.ContaRepository;
using ContaComissaoRepository = Repository.Financeiro.ContaComissaoRepository;
using ContaRateioRepository = Repository.Financeiro.ContaRateioRepository;
using ContaPagamentoRepository = Repository.Financeiro.ContaPagamentoRepository;
using ContaFinanceiraRepository = Repository.Financeiro.ContaFinanceiraRepository;
using ContaFinanceiraAgenteCobradorRepository = Repository.Financeiro.ContaFinanceiraAgenteCobradorRepository;
using ContratoModelosRepository = Repository.Financeiro.ContratoModelosRepository;
using DescontoEncargoRepository = Repository.Financeiro.DescontoEncargoRepository;
using DREModeloRepository = Repository.Financeiro.DREModeloRepository;
using EstornoRepository = Repository.Financeiro.EstornoRepository;
using FormaPagamentoRepository = Repository.Financeiro.FormaPagamentoRepository;
using NegociacaoRepository = Repository.Financeiro.NegociacaoRepository;
using PagamentoRepository = Repository.Financeiro.PagamentoRepository;
using PagamentoOnlineRepository = Repository.Financeiro.PagamentoOnlineRepository;
using PeriodoEncerramentoRepository = Repository.Financeiro.PeriodoEncerramentoRepository;
using PlanoContaRepository = Repository.Financeiro.PlanoContaRepository;
using ReciboAvulsoRepository = Repository.Financeiro.ReciboAvulsoRepository;
using TipoDocumentoRepository = Repository.Financeiro.TipoDocumentoRepository;
using TransferenciaContaRepository = Repository.Financeiro.TransferenciaContaRepository;
using ConciliacaoBancariaRepository = Repository.Financeiro.ConciliacaoBancariaRepository;
using ChequeRepository = Repository.Financeiro.ChequeRepository;
using ChequeHistoricoRepository = Repository.Financeiro.ChequeHistoricoRepository;
using DocumentoRepository = Repository.Fiscal.DocumentoRepository;
using DocumentoCCERepository = Repository.Fiscal.DocumentoCCERepository;
using DocumentoItemRepository = Repository.Fiscal.DocumentoItemRepository;
using DocumentoItemTributoRepository = Repository.Fiscal.DocumentoItemTributoRepository;
using DocumentoLogRepository = Repository.Fiscal.DocumentoLogRepository;
using DocumentoLoteRepository = Repository.Fiscal.DocumentoLoteRepository;
using DocumentoAIRPSRepository = Repository.Fiscal.DocumentoAIRPSRepository;
using DocumentoMovimentoRepository = Repository.Fiscal.DocumentoMovimentoRepository;
using EquipamentoCFeRepository = Repository.Fiscal.EquipamentoCFeRepository;
using EquipamentoPOSRepository = Repository.Fiscal.EquipamentoPOSRepository;
using FormulaTributoRepository = Repository.Fiscal.FormulaTributoRepository;
using GrupoTributacaoRepository = Repository.Fiscal.GrupoTributacaoRepository;
using InformacaoAdicionalRepository = Repository.Fiscal.InformacaoAdicionalRepository;
using InformacaoComplementarRepository = Repository.Fiscal.InformacaoComplementarRepository;
using ManifestoRepository = Repository.Fiscal.ManifestoRepository;
using ManifestoLogRepository = Repository.Fiscal.ManifestoLogRepository;
using NaturezaOperacaoRepository = Repository.Fiscal.NaturezaOperacaoRepository;
using OperacaoRepository = Repository.Fiscal.OperacaoRepository;
using OperacaoInterestadualRepository = Repository.Fiscal.OperacaoInterestadualRepository;
using OperacaoUsuarioRepository = Repository.Fiscal.OperacaoUsuarioRepository;
using RegraTributacaoRepository = Repository.Fiscal.RegraTributacaoRepository;
using SPEDFiscalRepository = Repository.Fiscal.SPEDFiscalRepository;
using TributoRepository = Repository.Fiscal.TributoRepository;
using VeiculoRepository = Repository.Frota.VeiculoRepository;
using AssinaturaRepository = Repository.Gerencia.AssinaturaRepository;
using BannerRepository = Repository.Gerencia.BannerRepository;
using BaseDadosRepository = Repository.Movimentacao.BaseDadosRepository;
using ConcorrenteRepository = Repository.Gerencia.ConcorrenteRepository;
using FluxoRepository = Repository.Gerencia.FluxoRepository;
using FonteRepository = Repository.Gerencia.FonteRepository;
using HelpRepository = Repository.Gerencia.HelpRepository;
using InstrucoesRepository = Repository.Gerencia.InstrucoesRepository;
using LeadRepository = Repository.Gerencia.LeadRepository;
using LicencaRepository = Repository.Gerencia.LicencaRepository;
using LicencaHistoricoTempoRepository = Repository.Gerencia.LicencaHistoricoTempoRepository;
using LicencaModuloRepository = Repository.Gerencia.LicencaModuloRepository;
using LicencaPeriodoRepository = Repository.Gerencia.LicencaPeriodoRepository;
using LicencaTipoRepository = Repository.Gerencia.LicencaTipoRepository;
using LogEventoRepository = Repository.Movimentacao.LogEventoRepository;
using NoticiaRepository = Repository.Gerencia.NoticiaRepository;
using RepresentanteRepository = Repository.Movimentacao.RepresentanteRepository;
using TarefasRepository = Repository.Gerencia.TarefasRepository;
using FaseVagaRepository = Repository.GP.FaseVagaRepository;

using ManufaturaAreaRepository = Repository.Manufatura.ManufaturaAreaRepository;
using ManufaturaMotivoCancelamentoRepository = Repository.Manufatura.ManufaturaMotivoCancelamentoRepository;
using ManufaturaPrioridadeRepository = Repository.Manufatura.ManufaturaPrioridadeRepository;
using ModeloLoteOrdemProducaoRepository = Repository.Manufatura.ModeloLoteOrdemProducaoRepository;
using ModeloOrdemProducaoRepository = Repository.Manufatura.ModeloOrdemProducaoRepository;
using OrdemProducaoRepository = Repository.Manufatura.OrdemProducaoRepository;
using RecursoProducaoRepository = Repository.Manufatura.RecursoProducaoRepository;
using AcompanhamentoProducaoRepository = Repository.Movimentacao.AcompanhamentoProducaoRepository;
using BairroEstabelecimentoRepository = Repository.Movimentacao.BairroEstabelecimentoRepository;
using CaixaRepository = Repository.Movimentacao.CaixaRepository;
using CallCenterFormaPagamentoRepository = Repository.Movimentacao.CallCenterFormaPagamentoRepository;
using CategoriaRepository = Repository.Movimentacao.CategoriaRepository;
using ColetagemRepository = Repository.Movimentacao.ColetagemRepository;
using CorRepository = Repository.Movimentacao.CorRepository;
using CupomRepository = Repository.Movimentacao.CupomRepository;
using EstoqueRepository = Repository.Movimentacao.EstoqueRepository;
using FabricanteRepository = Repository.Movimentacao.FabricanteRepository;
using FrenteCaixaRepository = Repository.Movimentacao.FrenteCaixaRepository;
using GradeRepository = Repository.Movimentacao.GradeRepository;
using ItemRepository = Repository.Movimentacao.ItemRepository;
using ItemComposicaoRepository = Repository.Movimentacao.ItemComposicaoRepository;
using ItemEstoqueRepository = Repository.Movimentacao.ItemEstoqueRepository;
using ItemGTINRepository = Repository.Movimentacao.ItemGTINRepository;
using MarcaRepository = Repository.Movimentacao.MarcaRepository;
using MarketPlaceRepository = Repository.Movimentacao.MarketPlaceRepository;
using MarketPlaceFormaPagamentoRepository = Repository.Movimentacao.MarketPlaceFormaPagamentoRepository;
using MarketPlacePedidoRepository = Repository.Movimentacao.MarketPlacePedidoRepository;
using MedidaRepository = Repository.Movimentacao.MedidaRepository;
using MenuMovimentacaoRepository = Repository.Movimentacao.MenuMovimentacaoRepository;
using MenuEstabelecimentoRepository = Repository.Movimentacao.MenuEstabelecimentoRepository;
using MetaRepository = Repository.Movimentacao.MetaRepository;
using MovimentoRepository = Repository.Movimentacao.MovimentoRepository;
using MovimentoItemRepository = Repository.Movimentacao.MovimentoItemRepository;
using MovimentoFormaPagamentoRepository = Repository.Movimentacao.MovimentoFormaPagamentoRepository;
using MovimentoFormaPagamentoTEFRepository = Repository.Movimentacao.MovimentoFormaPagamentoTEFRepository;
using MovimentoMotivoRepository = Repository.Movimentacao.MovimentoMotivoRepository;
using OrcamentoRepository = Repository.Movimentacao.OrcamentoRepository;
using OrdemServicoPrioridadeRepository = Repository.Movimentacao.OrdemServicoPrioridadeRepository;
using OrdemServicoStatusRepository = Repository.Movimentacao.OrdemServicoStatusRepository;
using PromocaoRepository = Repository.Movimentacao.PromocaoRepository;
using PrecoRepository = Repository.Movimentacao.PrecoRepository;
using ReceitaRepository = Repository.Movimentacao.ReceitaRepository;
using RegiaoAtendimentoRepository = Repository.Movimentacao.RegiaoAtendimentoRepository;
using RegraDescontoRepository = Repository.Movimentacao.RegraDescontoRepository;
using RegraPromocaoRepository = Repository.Movimentacao.RegraPromocaoRepository;
using RomaneioRepository = Repository.Movimentacao.RomaneioRepository;
using SecaoRepository = Repository.Movimentacao.SecaoRepository;
using SubCategoriaRepository = Repository.Movimentacao.SubCategoriaRepository;
using TamanhoRepository = Repository.Movimentacao.TamanhoRepository;
using ItemPrecoRepository = Repository.Movimentacao.ItemPrecoRepository;
using TaraRepository = Repository.Movimentacao.TaraRepository;
using TrocaDevolucaoRepository = Repository.Movimentacao.TrocaDevolucaoRepository;
using TrocaDevolucaoMotivoRepository = Repository.Movimentacao.TrocaDevolucaoMotivoRepository;
using AtualizaPrecoRepository = Repository.Movimentacao.AtualizaPrecoRepository;
using AtualizaPrecoItemRepository = Repository.Movimentacao.AtualizaPrecoItemRepository;
using ItemPrecoHistoricoRepository = Repository.Movimentacao.ItemPrecoHistoricoRepository;
using CaixaHistoricoRepository = Repository.Movimentacao.CaixaHistoricoRepository;
using DesativarBemRepository = Repository.Patrimonio.DesativarBemRepository;
using ReativarBemRepository = Repository.Patrimonio.ReativarBemRepository;
using PatrimonioAmbienteRepository = Repository.Patrimonio.PatrimonioAmbienteRepository;
using TransferenciaBemRepository = Repository.Patrimonio.TransferenciaBemRepository;
using PdvInstalacaoRepository = Repository.Pdv.InstalacaoRepository;
using MalaDiretaRepository = Repository.Pdv.MalaDiretaRepository;
using MensagemFilaRepository = Repository.Pdv.MensagemFilaRepository;
using ParametroRepository = Repository.Pdv.ParametroRepository;
using SincronizadorLogRepository = Repository.Pdv.SincronizadorLogRepository;
using FeriadoRepository = Repository.Ponto.FeriadoRepository;
using HorarioRepository = Repository.Ponto.HorarioRepository;
using JornadaTrabalhoRepository = Repository.Ponto.JornadaTrabalhoRepository;
using OrganogramaRepository = Repository.RH.OrganogramaRepository;
using AuditoriaRepository = Repository.Seguranca.AuditoriaRepository;
using AutorizacaoRepository = Repository.Seguranca.AutorizacaoRepository;
using AutorizavelRepository = Repository.Seguranca.AutorizavelRepository;
using LogRepository = Repository.Seguranca.LogRepository;
using ModuloRepository = Repository.Seguranca.ModuloRepository;
using CestRepository = Repository.Sped.CestRepository;
using CFOPRepository = Repository.Sped.CFOPRepository;
using CodigoEnquadramentoRepository = Repository.Sped.CodigoEnquadramentoRepository;
using GeneroFiscalRepository = Repository.Sped.GeneroFiscalRepository;
using InventarioRepository = Repository.Sped.InventarioRepository;
using NBSRepository = Repository.Sped.NBSRepository;
using NCMRepository = Repository.Sped.NCMRepository;
using SituacaoTributariaRepository = Repository.Sped.SituacaoTributariaRepository;
using GerenciadorCargaTrabalhoRepository = Repository.Gerenciador.CargaTrabalhoRepository;
using GerenciadorCargaTrabalho = Models.Bancos.Gerenciador.CargaTrabalho;
using IBPTRepository = Repository.Sped.IBPTRepository;
using IBPTImpostosRepository = Repository.Sped.IBPTImpostosRepository;
using DashboardRepository = Repository.Bi.DashboardRepository;
using DashboardGraficoRepository = Repository.Bi.DashboardGraficoRepository;
using DashboardTabRepository = Repository.Bi.DashboardTabRepository;
using DashboardTabItemRepository = Repository.Bi.DashboardTabItemRepository;
using DashboardResultadoRepository = Repository.Bi.DashboardResultadoRepository;
using DashboardResultadoFiltroRepository = Repository.Bi.DashboardResultadoFiltroRepository;
using MenuBiRepository = Repository.Bi.MenuBiRepository;
using TabelasSpedRepository = Repository.dbo.TabelasSpedRepository;
using ControleBarrilRepository = Repository.Cervejaria.ControleBarrilRepository;

namespace Repository
{
    /// <summary>
    /// Implements IDisposable so the context it holds is released through Dispose; no member of the
    /// class takes a lock, so the lazy fields and the generic cache assume one thread uses an
    /// instance at a time.
    /// </summary>
    public class UnitOfWork : IDisposable
    {
        #region Construtores

        /// <summary>
        /// Uses a context created elsewhere, which lets several units share one context if the
        /// caller passes the same instance. Dispose(true) still calls Dispose on it, so passing a
        /// context here hands over its lifetime: once this object is disposed, the passed context
        /// is disposed too. The usuario and grupo permissao fields stay null under this
        /// constructor.
        /// </summary>
        public UnitOfWork(EntitiesContext context)
        {
            _context = context;
            // Starts in the not-yet-disposed state so the first Dispose call releases the context.
            _disposed = false;
        }

        /// <summary>
        /// Builds its own context with EntitiesContext's parameterless constructor; this object
        /// owns it and releases it in Dispose. UsuarioRepository and GrupoPermissaoRepository
        /// return null for instances built this way, since only the three-argument constructor
        /// fills them.
        /// </summary>
        public UnitOfWork()
        {
            _context = new EntitiesContext();
            _disposed = false;
        }

        /// <summary>
        /// Only constructor that fills the readonly _usuario and _grupoPermissao fields. The two
        /// repositories are stored as given: they are not checked for null and are not rebuilt on
        /// dbContext, so each works with whatever context it was made with, which may differ from
        /// the one passed here.
        /// </summary>
        public UnitOfWork(EntitiesContext dbContext, UsuarioRepository usuarioBll, GrupoPermissaoRepository grupoBll)
        {
            _context = dbContext;
            _usuario = usuarioBll;
            _grupoPermissao = grupoBll;
            _disposed = false;
        }

        /// <summary>
        /// Replaces the context field with a fresh EntitiesContext. Cached repositories are not
        /// reset: a property already read keeps the context it was built with, while properties
        /// read for the first time afterward, and Generic&lt;T&gt; types not yet cached, get the
        /// new one. Save, SaveBasic and Dispose act on the new context only, and _disposed is left
        /// as it is.
        /// </summary>
        public void InstanceContext()
        {
            this._context = new EntitiesContext();
        }

        #endregion


        #region Repositorios
        /// <summary>
        /// Lazy getter pattern used by nearly every property below: the first read finds
        /// ambienteRepository null, builds the repository with the current _context and stores it;
        /// a second read skips construction and returns that same object, so any state kept inside
        /// the repository lasts as long as this UnitOfWork. The type is named with its full
        /// Repository.Aeb path because no using directive imports that namespace.
        /// </summary>
        public Repository.Aeb.AmbienteRepository AmbienteRepository
        {
            get
            {
                if (ambienteRepository == null)
                {
                    ambienteRepository = new Repository.Aeb.AmbienteRepository(_context);
                }
                return ambienteRepository;
            }
        }
        /// <summary>
        /// Same lazy pattern; only repositories actually read get constructed, so reading this one
        /// and AmbienteRepository creates exactly two objects and leaves the other fields null.
        /// </summary>
        public Repository.Aeb.AtendimentoTipoRepository AtendimentoTipoRepository
        {
            get
            {
                if (atendimentoTipoRepository == null)
                {
                    atendimentoTipoRepository = new Repository.Aeb.AtendimentoTipoRepository(_context);
                }
                return atendimentoTipoRepository;
            }
        }
        /// <summary>
        /// Built on the shared context, so entities it adds or changes are written by the next Save
        /// together with changes staged through any other repository taken from this object.
        /// </summary>
        public Repository.Aeb.AtendimentoAebRepository AtendimentoAebRepository
        {
            get
            {
                if (atendimentoAebRepository == null)
                {
                    atendimentoAebRepository = new Repository.Aeb.AtendimentoAebRepository(_context);
                }
                return atendimentoAebRepository;
            }
        }
        /// <summary>
        /// Full Repository.Aeb name is required; a short ObservacaoRepository name would have to
        /// resolve through the imported namespaces, and none of the aliases at the top maps it.
        /// </summary>
        public Repository.Aeb.ObservacaoRepository ObservacaoRepository
        {
            get
            {
                if (observacaoRepository == null)
                {
                    observacaoRepository = new Repository.Aeb.ObservacaoRepository(_context);
                }
                return observacaoRepository;
            }
        }
        /// <summary>
        /// Repository.Aeb.PedidoRepository is a different type from the Estoque
        /// PedidoCompraRepository exposed further down; each has its own backing field and
        /// instance.
        /// </summary>
        public Repository.Aeb.PedidoRepository PedidoRepository
        {
            get
            {
                if (pedidoRepository == null)
                {
                    pedidoRepository = new Repository.Aeb.PedidoRepository(_context);
                }
                return pedidoRepository;
            }
        }
        /// <summary>
        /// The instance is tied to this UnitOfWork: a second UnitOfWork builds its own copy on its
        /// own context, so changes staged here are only saved by this object's Save.
        /// </summary>
        public Repository.Aeb.PedidoItemExclusaoRepository PedidoItemExclusaoRepository
        {
            get
            {
                if (pedidoItemExclusaoRepository == null)
                {
                    pedidoItemExclusaoRepository = new Repository.Aeb.PedidoItemExclusaoRepository(_context);
                }
                return pedidoItemExclusaoRepository;
            }
        }
        /// <summary>
        /// Created with whatever _context holds at the moment of the first read; if InstanceContext
        /// ran earlier, that is the replacement context.
        /// </summary>
        public Repository.Aeb.PedidoItemTransferenciaRepository PedidoItemTransferenciaRepository
        {
            get
            {
                if (pedidoItemTransferenciaRepository == null)
                {
                    pedidoItemTransferenciaRepository = new Repository.Aeb.PedidoItemTransferenciaRepository(_context);
                }
                return pedidoItemTransferenciaRepository;
            }
        }
        /// <summary>
        /// Last of the Aeb properties; like the rest, nothing here clears the cached field, so the
        /// instance stays for the life of this object.
        /// </summary>
        public Repository.Aeb.PedidoObservacaoRepository PedidoObservacaoRepository
        {
            get
            {
                if (pedidoObservacaoRepository == null)
                {
                    pedidoObservacaoRepository = new Repository.Aeb.PedidoObservacaoRepository(_context);
                }
                return pedidoObservacaoRepository;
            }
        }
        /// <summary>
        /// The DashboardRepository alias at the top maps this name to
        /// Repository.Bi.DashboardRepository, which is what both the property type and the
        /// constructor call refer to.
        /// </summary>
        public DashboardRepository DashboardRepository
        {
            get
            {
                if (dashboardRepository == null)
                {
                    dashboardRepository = new DashboardRepository(_context);
                }
                return dashboardRepository;
            }
        }
        /// <summary>
        /// Resolves through the Repository.Bi alias; the typed instance is separate from any
        /// GenericRepository a caller obtains through Generic&lt;T&gt;, even for the same entity.
        /// </summary>
        public DashboardGraficoRepository DashboardGraficoRepository
        {
            get
            {
                if (dashboardGraficoRepository == null)
                {
                    dashboardGraficoRepository = new DashboardGraficoRepository(_context);
                }
                return dashboardGraficoRepository;
            }
        }
        /// <summary>
        /// Bi alias again; the getter checks the field on each read but constructs at most once per
        /// UnitOfWork as long as reads come from one thread.
        /// </summary>
        public DashboardTabRepository DashboardTabRepository
        {
            get
            {
                if (dashboardTabRepository == null)
                {
                    dashboardTabRepository = new DashboardTabRepository(_context);
                }
                return dashboardTabRepository;
            }
        }
        /// <summary>
        /// Lazily built on first read with the shared context; reading it after Dispose still
        /// returns the object, but its context has then been disposed.
        /// </summary>
        public DashboardTabItemRepository DashboardTabItemRepository
        {
            get
            {
                if (dashboardTabItemRepository == null)
                {
                    dashboardTabItemRepository = new DashboardTabItemRepository(_context);
                }
                return dashboardTabItemRepository;
            }
        }
        /// <summary>
        /// Bi alias; construction cost is paid only by callers that read this property, so holding
        /// a UnitOfWork without touching it creates no repository.
        /// </summary>
        public DashboardResultadoRepository DashboardResultadoRepository
        {
            get
            {
                if (dashboardResultadoRepository == null)
                {
                    dashboardResultadoRepository = new DashboardResultadoRepository(_context);
                }
                return dashboardResultadoRepository;
            }
        }

        /// <summary>
        /// Maps through the DashboardResultadoFiltroRepository alias to the Bi namespace; stored in
        /// dashboardResultadoFiltroRepository after the first read.
        /// </summary>
        public DashboardResultadoFiltroRepository DashboardResultadoFiltroRepository
        {
            get
            {
                if (dashboardResultadoFiltroRepository == null)
                {
                    dashboardResultadoFiltroRepository = new DashboardResultadoFiltroRepository(_context);
                }
                return dashboardResultadoFiltroRepository;
            }
        }
        /// <summary>
        /// MenuBiRepository alias points at Repository.Bi; it is a different type from the
        /// Gerenciador MenuRepository and the Movimentacao MenuMovimentacaoRepository further down.
        /// </summary>
        public MenuBiRepository MenuBiRepository
        {
            get
            {
                if (menuBiRepository == null)
                {
                    menuBiRepository = new MenuBiRepository(_context);
                }
                return menuBiRepository;
            }
        }
        /// <summary>
        /// The property is typed with the full Repository.Cervejaria name while the getter
        /// constructs through the ControleBarrilRepository alias; both name the same type, so the
        /// assignment compiles without a cast.
        /// </summary>
        public Repository.Cervejaria.ControleBarrilRepository ControleBarrilRepository
        {
            get
            {
                if (controleBarrilRepository == null)
                {
                    controleBarrilRepository = new ControleBarrilRepository(_context);
                }
                return controleBarrilRepository;
            }
        }

        /// <summary>
        /// A private auto-property rather than a plain field, but the TabelasSpedRepository getter
        /// treats it the same way: null until the first read, then holding the instance built on
        /// _context.
        /// </summary>
        private TabelasSpedRepository tabelasSpedRepository { get; set; }
        /// <summary>
        /// Backs EstabelecimentoConfiguracaoNPSeNotasRepository; its name spells NFSe while the
        /// type and public property spell NPSe, so a rename has to touch both spellings.
        /// </summary>
        private EstabelecimentoConfiguracaoNPSeNotasRepository estabelecimentoConfiguracaoNFSeNotasRepository { get; set; }
        /// <summary>
        /// No alias names this type, so it resolves from the enclosing Repository namespace or one
        /// of the namespace-wide using directives; if two imported namespaces declared it, the
        /// short name would stop compiling.
        /// </summary>
        public BairroRepository BairroRepository
        {
            get
            {
                if (bairroRepository == null)
                {
                    bairroRepository = new BairroRepository(_context);
                }
                return bairroRepository;
            }
        }
        /// <summary>
        /// Same unaliased lookup; the getter passes _context as the only constructor argument,
        /// which is what every lazy property in this class does.
        /// </summary>
        public BancoRepository BancoRepository
        {
            get
            {
                if (bancoRepository == null)
                {
                    bancoRepository = new BancoRepository(_context);
                }
                return bancoRepository;
            }
        }
        /// <summary>
        /// Lazily created and cached in cargoRepository; a null check on each read is the only cost
        /// after the first construction.
        /// </summary>
        public CargoRepository CargoRepository
        {
            get
            {
                if (cargoRepository == null)
                {
                    cargoRepository = new CargoRepository(_context);
                }
                return cargoRepository;
            }
        }
        /// <summary>
        /// Built on the shared context, so lookups it runs and entities it stages see the same
        /// tracked state as the other repositories from this object.
        /// </summary>
        public CepRepository CepRepository
        {
            get
            {
                if (cepRepository == null)
                {
                    cepRepository = new CepRepository(_context);
                }
                return cepRepository;
            }
        }
        /// <summary>
        /// Unaliased type; the first read constructs it, later reads return the stored object
        /// without touching _context again.
        /// </summary>
        public DepartamentoRepository DepartamentoRepository
        {
            get
            {
                if (departamentoRepository == null)
                {
                    departamentoRepository = new DepartamentoRepository(_context);
                }
                return departamentoRepository;
            }
        }
        /// <summary>
        /// Separate from EmpresaConfiguracaoRepository and EmpresaGerenciadorRepository below; each
        /// of the three caches its own instance in its own field.
        /// </summary>
        public EmpresaRepository EmpresaRepository
        {
            get
            {
                if (empresaRepository == null)
                {
                    empresaRepository = new EmpresaRepository(_context);
                }
                return empresaRepository;
            }
        }
        /// <summary>
        /// Lazy getter on the shared context; created once per UnitOfWork provided reads are not
        /// made concurrently from several threads.
        /// </summary>
        public EstabelecimentoRepository EstabelecimentoRepository
        {
            get
            {
                if (estabelecimentoRepository == null)
                {
                    estabelecimentoRepository = new EstabelecimentoRepository(_context);
                }
                return estabelecimentoRepository;
            }
        }
        /// <summary>
        /// Distinct from EstabelecimentoConfiguracaoNPSeNotasRepository, which is backed by a
        /// private auto-property instead of a plain field.
        /// </summary>
        public EstabelecimentoConfiguracaoRepository EstabelecimentoConfiguracaoRepository
        {
            get
            {
                if (estabelecimentoConfiguracaoRepository == null)
                {
                    estabelecimentoConfiguracaoRepository = new EstabelecimentoConfiguracaoRepository(_context);
                }
                return estabelecimentoConfiguracaoRepository;
            }
        }
        /// <summary>
        /// Only created when read; saving changes made through it requires calling Save, SaveBasic
        /// or Save(object) on this UnitOfWork.
        /// </summary>
        public EstabelecimentoContatoRepository EstabelecimentoContatoRepository
        {
            get
            {
                if (estabelecimentoContatoRepository == null)
                {
                    estabelecimentoContatoRepository = new EstabelecimentoContatoRepository(_context);
                }
                return estabelecimentoContatoRepository;
            }
        }
        /// <summary>
        /// Shares the context of the Estabelecimento repositories above, so related changes made
        /// through them go out in the same Save call.
        /// </summary>
        public EstabelecimentoEmailRepository EstabelecimentoEmailRepository
        {
            get
            {
                if (estabelecimentoEmailRepository == null)
                {
                    estabelecimentoEmailRepository = new EstabelecimentoEmailRepository(_context);
                }
                return estabelecimentoEmailRepository;
            }
        }
        /// <summary>
        /// Cached in equipeRepository; if InstanceContext runs after the first read, this instance
        /// keeps pointing at the earlier context.
        /// </summary>
        public EquipeRepository EquipeRepository
        {
            get
            {
                if (equipeRepository == null)
                {
                    equipeRepository = new EquipeRepository(_context);
                }
                return equipeRepository;
            }
        }
        /// <summary>
        /// Unaliased lookup; built on first read and reused afterward.
        /// </summary>
        public AgendaRepository AgendaRepository
        {
            get
            {
                if (agendaRepository == null)
                {
                    agendaRepository = new AgendaRepository(_context);
                }
                return agendaRepository;
            }
        }
        /// <summary>
        /// Lazily created; changes staged through it and through AgendaRepository share a context
        /// and are saved together.
        /// </summary>
        public AgendaComentarioRepository AgendaComentarioRepository
        {
            get
            {
                if (agendaComentarioRepository == null)
                {
                    agendaComentarioRepository = new AgendaComentarioRepository(_context);
                }
                return agendaComentarioRepository;
            }
        }
        /// <summary>
        /// Construction receives the current _context; no other constructor argument is supplied by
        /// this class.
        /// </summary>
        public HoldingRepository HoldingRepository
        {
            get
            {
                if (holdingRepository == null)
                {
                    holdingRepository = new HoldingRepository(_context);
                }
                return holdingRepository;
            }
        }
        /// <summary>
        /// The alias at the top maps this name to Repository.Delivery.MetaProjecaoRepository, even
        /// though the property sits among the unaliased ones; it is a different type from the
        /// Movimentacao MetaRepository.
        /// </summary>
        public MetaProjecaoRepository MetaProjecaoRepository
        {
            get
            {
                if (metaProjecaoRepository == null)
                {
                    metaProjecaoRepository = new MetaProjecaoRepository(_context);
                }
                return metaProjecaoRepository;
            }
        }
        /// <summary>
        /// Unaliased; the getter's null check means a repository whose construction throws leaves
        /// the field null, so the next read tries to construct it again.
        /// </summary>
        public ModeloEmailRepository ModeloEmailRepository
        {
            get
            {
                if (modeloEmailRepository == null)
                {
                    modeloEmailRepository = new ModeloEmailRepository(_context);
                }
                return modeloEmailRepository;
            }
        }
        /// <summary>
        /// Cached in municipioRepository after the first read; reading several related lookup
        /// repositories in a row builds each of them once.
        /// </summary>
        public MunicipioRepository MunicipioRepository
        {
            get
            {
                if (municipioRepository == null)
                {
                    municipioRepository = new MunicipioRepository(_context);
                }
                return municipioRepository;
            }
        }
        /// <summary>
        /// Lazy getter on the shared context; the instance is not disposed separately, only the
        /// context is disposed by Dispose.
        /// </summary>
        public PaisRepository PaisRepository
        {
            get
            {
                if (paisRepository == null)
                {
                    paisRepository = new PaisRepository(_context);
                }
                return paisRepository;
            }
        }
        /// <summary>
        /// Built once per UnitOfWork; the Pessoa repositories that follow each keep their own field
        /// and instance but share this context.
        /// </summary>
        public PessoaRepository PessoaRepository
        {
            get
            {
                if (pessoaRepository == null)
                {
                    pessoaRepository = new PessoaRepository(_context);
                }
                return pessoaRepository;
            }
        }
        /// <summary>
        /// Lazily created on first read; changes made through it are committed by this object's
        /// save methods, not by the repository on its own behalf.
        /// </summary>
        public PessoaComissaoRepository PessoaComissaoRepository
        {
            get
            {
                if (pessoaComissaoRepository == null)
                {
                    pessoaComissaoRepository = new PessoaComissaoRepository(_context);
                }
                return pessoaComissaoRepository;
            }
        }
        /// <summary>
        /// Same pattern; pessoaCreditoRepository stays null until this property is first read.
        /// </summary>
        public PessoaCreditoRepository PessoaCreditoRepository
        {
            get
            {
                if (pessoaCreditoRepository == null)
                {
                    pessoaCreditoRepository = new PessoaCreditoRepository(_context);
                }
                return pessoaCreditoRepository;
            }
        }
        /// <summary>
        /// Unaliased type built with the current _context on first access.
        /// </summary>
        public PessoaGrupoRepository PessoaGrupoRepository
        {
            get
            {
                if (pessoaGrupoRepository == null)
                {
                    pessoaGrupoRepository = new PessoaGrupoRepository(_context);
                }
                return pessoaGrupoRepository;
            }
        }
        /// <summary>
        /// Lazy getter; a second UnitOfWork would build its own copy, so state held in this
        /// instance is not shared across units.
        /// </summary>
        public PessoaSituacaoRepository PessoaSituacaoRepository
        {
            get
            {
                if (pessoaSituacaoRepository == null)
                {
                    pessoaSituacaoRepository = new PessoaSituacaoRepository(_context);
                }
                return pessoaSituacaoRepository;
            }
        }
        /// <summary>
        /// Backing field is named ufRepository in lower case; the property is the only member that
        /// assigns it.
        /// </summary>
        public UFRepository UFRepository
        {
            get
            {
                if (ufRepository == null)
                {
                    ufRepository = new UFRepository(_context);
                }
                return ufRepository;
            }
        }
        /// <summary>
        /// TabelasSpedRepository is aliased to Repository.dbo.TabelasSpedRepository; its backing
        /// store is the private auto-property declared above rather than a field.
        /// </summary>
        public TabelasSpedRepository TabelasSpedRepository
        {
            get
            {
                if (tabelasSpedRepository == null)
                {
                    tabelasSpedRepository = new TabelasSpedRepository(_context);
                }
                return tabelasSpedRepository;
            }
        }
        /// <summary>
        /// Reads and assigns estabelecimentoConfiguracaoNFSeNotasRepository, the auto-property
        /// whose name spells NFSe; the created object is of the NPSe type the property returns.
        /// </summary>
        public EstabelecimentoConfiguracaoNPSeNotasRepository EstabelecimentoConfiguracaoNPSeNotasRepository
        {
            get
            {
                if (estabelecimentoConfiguracaoNFSeNotasRepository == null)
                {
                    estabelecimentoConfiguracaoNFSeNotasRepository = new EstabelecimentoConfiguracaoNPSeNotasRepository(_context);
                }
                return estabelecimentoConfiguracaoNFSeNotasRepository;
            }
        }
        /// <summary>
        /// Unaliased and separate from the Gerenciador DispositivoGerenciadorRepository further
        /// down, which has its own field.
        /// </summary>
        public DispositivoRepository DispositivoRepository
        {
            get
            {
                if (dispositivoRepository == null)
                {
                    dispositivoRepository = new DispositivoRepository(_context);
                }
                return dispositivoRepository;
            }
        }
        /// <summary>
        /// Lazy getter on the shared context; built once, then returned from downloadRepository.
        /// </summary>
        public DownloadRepository DownloadRepository
        {
            get
            {
                if (downloadRepository == null)
                {
                    downloadRepository = new DownloadRepository(_context);
                }
                return downloadRepository;
            }
        }
        /// <summary>
        /// Distinct from LogEventoRepository and the Seguranca LogRepository; each of the three is
        /// cached separately.
        /// </summary>
        public EventoLogRepository EventoLogRepository
        {
            get
            {
                if (eventoLogRepository == null)
                {
                    eventoLogRepository = new EventoLogRepository(_context);
                }
                return eventoLogRepository;
            }
        }
        /// <summary>
        /// Constructed only when read; the null check costs nothing noticeable on later reads.
        /// </summary>
        public FavoritoRepository FavoritoRepository
        {
            get
            {
                if (favoritoRepository == null)
                {
                    favoritoRepository = new FavoritoRepository(_context);
                }
                return favoritoRepository;
            }
        }
        /// <summary>
        /// Cached in filtroRepository; uses whatever context _context holds when first read.
        /// </summary>
        public FiltroRepository FiltroRepository
        {
            get
            {
                if (filtroRepository == null)
                {
                    filtroRepository = new FiltroRepository(_context);
                }
                return filtroRepository;
            }
        }
        /// <summary>
        /// Unaliased lookup; created once and reused for the rest of this UnitOfWork's life.
        /// </summary>
        public ImpressoraRepository ImpressoraRepository
        {
            get
            {
                if (impressoraRepository == null)
                {
                    impressoraRepository = new ImpressoraRepository(_context);
                }
                return impressoraRepository;
            }
        }
        /// <summary>
        /// Separate from IntegracaoPOSRepository below; both are built on the same context so their
        /// changes save together.
        /// </summary>
        public IntegracaoRepository IntegracaoRepository
        {
            get
            {
                if (integracaoRepository == null)
                {
                    integracaoRepository = new IntegracaoRepository(_context);
                }
                return integracaoRepository;
            }
        }
        /// <summary>
        /// Lazily built on first read with _context.
        /// </summary>
        public IntegracaoPOSRepository IntegracaoPOSRepository
        {
            get
            {
                if (integracaoPOSRepository == null)
                {
                    integracaoPOSRepository = new IntegracaoPOSRepository(_context);
                }
                return integracaoPOSRepository;
            }
        }
        /// <summary>
        /// Mensageria and Mensageiro below are separate types with separate fields; reading one
        /// does not create the other.
        /// </summary>
        public MensageriaRepository MensageriaRepository
        {
            get
            {
                if (mensageriaRepository == null)
                {
                    mensageriaRepository = new MensageriaRepository(_context);
                }
                return mensageriaRepository;
            }
        }
        /// <summary>
        /// Cached in mensageiroRepository after its first construction.
        /// </summary>
        public MensageiroRepository MensageiroRepository
        {
            get
            {
                if (mensageiroRepository == null)
                {
                    mensageiroRepository = new MensageiroRepository(_context);
                }
                return mensageiroRepository;
            }
        }
        /// <summary>
        /// Lazy getter; changes staged through it are only persisted when a save method on this
        /// object runs.
        /// </summary>
        public NotificacaoRepository NotificacaoRepository
        {
            get
            {
                if (notificacaoRepository == null)
                {
                    notificacaoRepository = new NotificacaoRepository(_context);
                }
                return notificacaoRepository;
            }
        }
        /// <summary>
        /// Last of the unaliased general repositories; same build-once, return-stored behaviour.
        /// </summary>
        public PainelControleRepository PainelControleRepository
        {
            get
            {
                if (painelControleRepository == null)
                {
                    painelControleRepository = new PainelControleRepository(_context);
                }
                return painelControleRepository;
            }
        }
        /// <summary>
        /// Contratos types have no using directive, so each property names its type with the full
        /// Repository.Contratos path.
        /// </summary>
        public Repository.Contratos.ContratoRepository ContratoRepository
        {
            get
            {
                if (contratoRepository == null)
                {
                    contratoRepository = new Repository.Contratos.ContratoRepository(_context);
                }
                return contratoRepository;
            }
        }
        /// <summary>
        /// Full Contratos path; built on first read with the shared context and stored in
        /// contratoSituacaoRepository.
        /// </summary>
        public Repository.Contratos.ContratoSituacaoRepository ContratoSituacaoRepository
        {
            get
            {
                if (contratoSituacaoRepository == null)
                {
                    contratoSituacaoRepository = new Repository.Contratos.ContratoSituacaoRepository(_context);
                }
                return contratoSituacaoRepository;
            }
        }
        /// <summary>
        /// Lazily created; shares the context with ContratoRepository so a contract and its
        /// services staged together are written by one Save.
        /// </summary>
        public Repository.Contratos.ContratoServicoRepository ContratoServicoRepository
        {
            get
            {
                if (contratoServicoRepository == null)
                {
                    contratoServicoRepository = new Repository.Contratos.ContratoServicoRepository(_context);
                }
                return contratoServicoRepository;
            }
        }
        /// <summary>
        /// Full Repository.Contratos name; cached after the first read.
        /// </summary>
        public Repository.Contratos.ContratoSocioRepository ContratoSocioRepository
        {
            get
            {
                if (contratoSocioRepository == null)
                {
                    contratoSocioRepository = new Repository.Contratos.ContratoSocioRepository(_context);
                }
                return contratoSocioRepository;
            }
        }
        /// <summary>
        /// Built once on _context; a later InstanceContext call does not rebuild it.
        /// </summary>
        public Repository.Contratos.ContratoAnexoRepository ContratoAnexoRepository
        {
            get
            {
                if (contratoAnexoRepository == null)
                {
                    contratoAnexoRepository = new Repository.Contratos.ContratoAnexoRepository(_context);
                }
                return contratoAnexoRepository;
            }
        }
        /// <summary>
        /// Lazy getter on the shared context, stored in contratoFinanceiroParcelaRepository.
        /// </summary>
        public Repository.Contratos.ContratoFinanceiroParcelaRepository ContratoFinanceiroParcelaRepository
        {
            get
            {
                if (contratoFinanceiroParcelaRepository == null)
                {
                    contratoFinanceiroParcelaRepository = new Repository.Contratos.ContratoFinanceiroParcelaRepository(_context);
                }
                return contratoFinanceiroParcelaRepository;
            }
        }
        /// <summary>
        /// The property name and its type differ: ModeloContratoRepository returns a
        /// ContratoModelosRepository, which the alias maps to Repository.Financeiro, and it is
        /// backed by the contratoModelosRepository field; search by the type name when tracing
        /// uses.
        /// </summary>
        public ContratoModelosRepository ModeloContratoRepository
        {
            get
            {
                if (contratoModelosRepository == null)
                {
                    contratoModelosRepository = new ContratoModelosRepository(_context);
                }
                return contratoModelosRepository;
            }
        }
        /// <summary>
        /// Full Contratos path; created on first read, reused afterward.
        /// </summary>
        public Repository.Contratos.ContratoGrupoRepository ContratoGrupoRepository
        {
            get
            {
                if (contratoGrupoRepository == null)
                {
                    contratoGrupoRepository = new Repository.Contratos.ContratoGrupoRepository(_context);
                }
                return contratoGrupoRepository;
            }
        }
        /// <summary>
        /// Lazily created on the shared context; ContratoRenovacaoItensRepository below is a
        /// separate instance on the same context.
        /// </summary>
        public Repository.Contratos.ContratoRenovacaoRepository ContratoRenovacaoRepository
        {
            get
            {
                if (contratoRenovacaoRepository == null)
                {
                    contratoRenovacaoRepository = new Repository.Contratos.ContratoRenovacaoRepository(_context);
                }
                return contratoRenovacaoRepository;
            }
        }
        /// <summary>
        /// Cached in contratoRenovacaoItensRepository after the first read.
        /// </summary>
        public Repository.Contratos.ContratoRenovacaoItensRepository ContratoRenovacaoItensRepository
        {
            get
            {
                if (contratoRenovacaoItensRepository == null)
                {
                    contratoRenovacaoItensRepository = new Repository.Contratos.ContratoRenovacaoItensRepository(_context);
                }
                return contratoRenovacaoItensRepository;
            }
        }
        /// <summary>
        /// Last Contratos property in this block; AtendimentoSituacaoRepository further down also
        /// comes from Repository.Contratos.
        /// </summary>
        public Repository.Contratos.ContratoProdutoRepository ContratoProdutoRepository
        {
            get
            {
                if (contratoProdutoRepository == null)
                {
                    contratoProdutoRepository = new Repository.Contratos.ContratoProdutoRepository(_context);
                }
                return contratoProdutoRepository;
            }
        }
        /// <summary>
        /// Crm types are also named by full path; each Crm property keeps its own backing field
        /// declared near the end of the class.
        /// </summary>
        public Repository.Crm.CheckListRepository CheckListRepository
        {
            get
            {
                if (checkListRepository == null)
                {
                    checkListRepository = new Repository.Crm.CheckListRepository(_context);
                }
                return checkListRepository;
            }
        }
        /// <summary>
        /// Full Repository.Crm name; built on first read with _context.
        /// </summary>
        public Repository.Crm.NpsAvaliacaoRepository NpsAvaliacaoRepository
        {
            get
            {
                if (npsAvaliacaoRepository == null)
                {
                    npsAvaliacaoRepository = new Repository.Crm.NpsAvaliacaoRepository(_context);
                }
                return npsAvaliacaoRepository;
            }
        }
        /// <summary>
        /// Lazy getter; PerguntaItemRepository below shares the same context, so questions and
        /// their items staged together save together.
        /// </summary>
        public Repository.Crm.PerguntaRepository PerguntaRepository
        {
            get
            {
                if (perguntaRepository == null)
                {
                    perguntaRepository = new Repository.Crm.PerguntaRepository(_context);
                }
                return perguntaRepository;
            }
        }
        /// <summary>
        /// Cached in perguntaItemRepository once created.
        /// </summary>
        public Repository.Crm.PerguntaItemRepository PerguntaItemRepository
        {
            get
            {
                if (perguntaItemRepository == null)
                {
                    perguntaItemRepository = new Repository.Crm.PerguntaItemRepository(_context);
                }
                return perguntaItemRepository;
            }
        }
        /// <summary>
        /// Built once per UnitOfWork with the context current at first read.
        /// </summary>
        public Repository.Crm.ProcessoRepository ProcessoRepository
        {
            get
            {
                if (processoRepository == null)
                {
                    processoRepository = new Repository.Crm.ProcessoRepository(_context);
                }
                return processoRepository;
            }
        }
        /// <summary>
        /// Lazily constructed; stored in processoQuestionarioRepository.
        /// </summary>
        public Repository.Crm.ProcessoQuestionarioRepository ProcessoQuestionarioRepository
        {
            get
            {
                if (processoQuestionarioRepository == null)
                {
                    processoQuestionarioRepository = new Repository.Crm.ProcessoQuestionarioRepository(_context);
                }
                return processoQuestionarioRepository;
            }
        }
        /// <summary>
        /// Crm type by full name; the related FluxoTrabalho repositories below are separate
        /// instances on this same context.
        /// </summary>
        public Repository.Crm.FluxoTrabalhoRepository FluxoTrabalhoRepository
        {
            get
            {
                if (fluxoTrabalhoRepository == null)
                {
                    fluxoTrabalhoRepository = new Repository.Crm.FluxoTrabalhoRepository(_context);
                }
                return fluxoTrabalhoRepository;
            }
        }
        /// <summary>
        /// Created on first read, returned from its field afterward.
        /// </summary>
        public Repository.Crm.FluxoTrabalhoProcessoRepository FluxoTrabalhoProcessoRepository
        {
            get
            {
                if (fluxoTrabalhoProcessoRepository == null)
                {
                    fluxoTrabalhoProcessoRepository = new Repository.Crm.FluxoTrabalhoProcessoRepository(_context);
                }
                return fluxoTrabalhoProcessoRepository;
            }
        }
        /// <summary>
        /// Lazy getter on the shared context.
        /// </summary>
        public Repository.Crm.FluxoTrabalhoUsuarioRepository FluxoTrabalhoUsuarioRepository
        {
            get
            {
                if (fluxoTrabalhoUsuarioRepository == null)
                {
                    fluxoTrabalhoUsuarioRepository = new Repository.Crm.FluxoTrabalhoUsuarioRepository(_context);
                }
                return fluxoTrabalhoUsuarioRepository;
            }
        }
        /// <summary>
        /// Separate from SubModeloDocumentoRepository further down; each has its own field.
        /// </summary>
        public Repository.Crm.ModeloDocumentoRepository ModeloDocumentoRepository
        {
            get
            {
                if (modeloDocumentoRepository == null)
                {
                    modeloDocumentoRepository = new Repository.Crm.ModeloDocumentoRepository(_context);
                }
                return modeloDocumentoRepository;
            }
        }
        /// <summary>
        /// Crm TarefaRepository is a different type from TarefasRepository, which the alias maps to
        /// Repository.Gerencia; they have separate fields and instances.
        /// </summary>
        public Repository.Crm.TarefaRepository TarefaRepository
        {
            get
            {
                if (tarefaRepository == null)
                {
                    tarefaRepository = new Repository.Crm.TarefaRepository(_context);
                }
                return tarefaRepository;
            }
        }
        /// <summary>
        /// Lazily created; changes staged here are saved with those made through TarefaRepository
        /// when Save runs.
        /// </summary>
        public Repository.Crm.TarefaComentarioRepository TarefaComentarioRepository
        {
            get
            {
                if (tarefaComentarioRepository == null)
                {
                    tarefaComentarioRepository = new Repository.Crm.TarefaComentarioRepository(_context);
                }
                return tarefaComentarioRepository;
            }
        }
        /// <summary>
        /// Cached in tarefaHistoricoRepository after its first construction.
        /// </summary>
        public Repository.Crm.TarefaHistoricoRepository TarefaHistoricoRepository
        {
            get
            {
                if (tarefaHistoricoRepository == null)
                {
                    tarefaHistoricoRepository = new Repository.Crm.TarefaHistoricoRepository(_context);
                }
                return tarefaHistoricoRepository;
            }
        }
        /// <summary>
        /// Full Crm path; built on first read.
        /// </summary>
        public Repository.Crm.RotaRepository RotaRepository
        {
            get
            {
                if (rotaRepository == null)
                {
                    rotaRepository = new Repository.Crm.RotaRepository(_context);
                }
                return rotaRepository;
            }
        }
        /// <summary>
        /// Lazily created on the shared context.
        /// </summary>
        public Repository.Crm.RotaItemRepository RotaItemRepository
        {
            get
            {
                if (rotaItemRepository == null)
                {
                    rotaItemRepository = new Repository.Crm.RotaItemRepository(_context);
                }
                return rotaItemRepository;
            }
        }
        /// <summary>
        /// Cached after first read; RotaMapeamentoItensRepository below is separate.
        /// </summary>
        public Repository.Crm.RotaMapeamentoRepository RotaMapeamentoRepository
        {
            get
            {
                if (rotaMapeamentoRepository == null)
                {
                    rotaMapeamentoRepository = new Repository.Crm.RotaMapeamentoRepository(_context);
                }
                return rotaMapeamentoRepository;
            }
        }
        /// <summary>
        /// Lazy getter, stored in rotaMapeamentoItensRepository.
        /// </summary>
        public Repository.Crm.RotaMapeamentoItensRepository RotaMapeamentoItensRepository
        {
            get
            {
                if (rotaMapeamentoItensRepository == null)
                {
                    rotaMapeamentoItensRepository = new Repository.Crm.RotaMapeamentoItensRepository(_context);
                }
                return rotaMapeamentoItensRepository;
            }
        }
        /// <summary>
        /// Built once with the context current at first read.
        /// </summary>
        public Repository.Crm.TarefaDetalheRepository TarefaDetalheRepository
        {
            get
            {
                if (tarefaDetalheRepository == null)
                {
                    tarefaDetalheRepository = new Repository.Crm.TarefaDetalheRepository(_context);
                }
                return tarefaDetalheRepository;
            }
        }
        /// <summary>
        /// Crm PrioridadeRepository is separate from ManufaturaPrioridadeRepository and
        /// OrdemServicoPrioridadeRepository; each is cached on its own.
        /// </summary>
        public Repository.Crm.PrioridadeRepository PrioridadeRepository
        {
            get
            {
                if (prioridadeRepository == null)
                {
                    prioridadeRepository = new Repository.Crm.PrioridadeRepository(_context);
                }
                return prioridadeRepository;
            }
        }
        /// <summary>
        /// Full Crm path; created on first read.
        /// </summary>
        public Repository.Crm.SegmentoRepository SegmentoRepository
        {
            get
            {
                if (segmentoRepository == null)
                {
                    segmentoRepository = new Repository.Crm.SegmentoRepository(_context);
                }
                return segmentoRepository;
            }
        }
        /// <summary>
        /// Crm SituacaoRepository differs from PessoaSituacaoRepository and
        /// ContratoSituacaoRepository; reading one does not build the others.
        /// </summary>
        public Repository.Crm.SituacaoRepository SituacaoRepository
        {
            get
            {
                if (situacaoRepository == null)
                {
                    situacaoRepository = new Repository.Crm.SituacaoRepository(_context);
                }
                return situacaoRepository;
            }
        }
        /// <summary>
        /// The backing field is spelled tarefaalocadoresRepository in lower case; the property is
        /// the only place that reads or assigns it.
        /// </summary>
        public Repository.Crm.TarefaAlocadoresRepository TarefaAlocadoresRepository
        {
            get
            {
                if (tarefaalocadoresRepository == null)
                {
                    tarefaalocadoresRepository = new Repository.Crm.TarefaAlocadoresRepository(_context);
                }
                return tarefaalocadoresRepository;
            }
        }
        /// <summary>
        /// Crm AtendimentoRepository is separate from the Aeb AtendimentoAebRepository and
        /// AtendimentoTipoRepository above.
        /// </summary>
        public Repository.Crm.AtendimentoRepository AtendimentoRepository
        {
            get
            {
                if (atendimentoRepository == null)
                {
                    atendimentoRepository = new Repository.Crm.AtendimentoRepository(_context);
                }
                return atendimentoRepository;
            }
        }
        /// <summary>
        /// Although it sits among Crm properties, its type is
        /// Repository.Contratos.AtendimentoSituacaoRepository, and its field is typed the same way.
        /// </summary>
        public Repository.Contratos.AtendimentoSituacaoRepository AtendimentoSituacaoRepository
        {
            get
            {
                if (atendimentoSituacaoRepository == null)
                {
                    atendimentoSituacaoRepository = new Repository.Contratos.AtendimentoSituacaoRepository(_context);
                }
                return atendimentoSituacaoRepository;
            }
        }
        /// <summary>
        /// Lazily created; stored in tarefaAnexoRepository.
        /// </summary>
        public Repository.Crm.TarefaAnexoRepository TarefaAnexoRepository
        {
            get
            {
                if (tarefaAnexoRepository == null)
                {
                    tarefaAnexoRepository = new Repository.Crm.TarefaAnexoRepository(_context);
                }
                return tarefaAnexoRepository;
            }
        }
        /// <summary>
        /// Last Crm property; built on first read with _context.
        /// </summary>
        public Repository.Crm.SubModeloDocumentoRepository SubModeloDocumentoRepository
        {
            get
            {
                if (subModeloDocumentoRepository == null)
                {
                    subModeloDocumentoRepository = new Repository.Crm.SubModeloDocumentoRepository(_context);
                }
                return subModeloDocumentoRepository;
            }
        }
        /// <summary>
        /// AreaRepository is aliased to Repository.Delivery.AreaRepository; separate from
        /// ManufaturaAreaRepository further down.
        /// </summary>
        public AreaRepository AreaRepository
        {
            get
            {
                if (areaRepository == null)
                {
                    areaRepository = new AreaRepository(_context);
                }
                return areaRepository;
            }
        }
        /// <summary>
        /// Delivery alias; built on first read and cached in areaExclusaoRepository.
        /// </summary>
        public AreaExclusaoRepository AreaExclusaoRepository
        {
            get
            {
                if (areaExclusaoRepository == null)
                {
                    areaExclusaoRepository = new AreaExclusaoRepository(_context);
                }
                return areaExclusaoRepository;
            }
        }
        /// <summary>
        /// Delivery HorarioFuncionamentoRepository is a different type from the Ponto
        /// HorarioRepository; each has its own field.
        /// </summary>
        public HorarioFuncionamentoRepository HorarioFuncionamentoRepository
        {
            get
            {
                if (horarioFuncionamentoRepository == null)
                {
                    horarioFuncionamentoRepository = new HorarioFuncionamentoRepository(_context);
                }
                return horarioFuncionamentoRepository;
            }
        }
        /// <summary>
        /// Delivery alias; created once per UnitOfWork.
        /// </summary>
        public PublicacaoRepository PublicacaoRepository
        {
            get
            {
                if (publicacaoRepository == null)
                {
                    publicacaoRepository = new PublicacaoRepository(_context);
                }
                return publicacaoRepository;
            }
        }
        /// <summary>
        /// Delivery alias; the two TaxaEntrega variants below are separate instances on the same
        /// context.
        /// </summary>
        public TaxaEntregaRepository TaxaEntregaRepository
        {
            get
            {
                if (taxaEntregaRepository == null)
                {
                    taxaEntregaRepository = new TaxaEntregaRepository(_context);
                }
                return taxaEntregaRepository;
            }
        }
        /// <summary>
        /// Maps to Repository.Delivery.TaxaEntregaDistanciaRepository through its alias; cached
        /// after first read.
        /// </summary>
        public TaxaEntregaDistanciaRepository TaxaEntregaDistanciaRepository
        {
            get
            {
                if (taxaEntregaDistanciaRepository == null)
                {
                    taxaEntregaDistanciaRepository = new TaxaEntregaDistanciaRepository(_context);
                }
                return taxaEntregaDistanciaRepository;
            }
        }
        /// <summary>
        /// Delivery alias; lazily built with the shared context.
        /// </summary>
        public TaxaEntregaDiferenciadaRepository TaxaEntregaDiferenciadaRepository
        {
            get
            {
                if (taxaEntregaDiferenciadaRepository == null)
                {
                    taxaEntregaDiferenciadaRepository = new TaxaEntregaDiferenciadaRepository(_context);
                }
                return taxaEntregaDiferenciadaRepository;
            }
        }
        /// <summary>
        /// Estoque block begins: AcertoAjusteRepository is aliased to Repository.Estoque, as are
        /// the properties through ContagemRepository.
        /// </summary>
        public AcertoAjusteRepository AcertoAjusteRepository
        {
            get
            {
                if (acertoAjusteRepository == null)
                {
                    acertoAjusteRepository = new AcertoAjusteRepository(_context);
                }
                return acertoAjusteRepository;
            }
        }
        /// <summary>
        /// Estoque alias; built on first read.
        /// </summary>
        public AcertoAjusteMotivoRepository AcertoAjusteMotivoRepository
        {
            get
            {
                if (acertoAjusteMotivoRepository == null)
                {
                    acertoAjusteMotivoRepository = new AcertoAjusteMotivoRepository(_context);
                }
                return acertoAjusteMotivoRepository;
            }
        }
        /// <summary>
        /// Estoque alias; cached in balancoRepository.
        /// </summary>
        public BalancoRepository BalancoRepository
        {
            get
            {
                if (balancoRepository == null)
                {
                    balancoRepository = new BalancoRepository(_context);
                }
                return balancoRepository;
            }
        }
        /// <summary>
        /// Estoque alias; built on the shared context so quotation changes save with the rest.
        /// </summary>
        public CotacaoCompraRepository CotacaoCompraRepository
        {
            get
            {
                if (cotacaoCompraRepository == null)
                {
                    cotacaoCompraRepository = new CotacaoCompraRepository(_context);
                }
                return cotacaoCompraRepository;
            }
        }
        /// <summary>
        /// Estoque EncerramentoRepository is separate from the Financeiro
        /// PeriodoEncerramentoRepository below.
        /// </summary>
        public EncerramentoRepository EncerramentoRepository
        {
            get
            {
                if (encerramentoRepository == null)
                {
                    encerramentoRepository = new EncerramentoRepository(_context);
                }
                return encerramentoRepository;
            }
        }
        /// <summary>
        /// Estoque alias; a different type from the Aeb PedidoRepository above.
        /// </summary>
        public PedidoCompraRepository PedidoCompraRepository
        {
            get
            {
                if (pedidoCompraRepository == null)
                {
                    pedidoCompraRepository = new PedidoCompraRepository(_context);
                }
                return pedidoCompraRepository;
            }
        }
        /// <summary>
        /// Estoque alias; created once per UnitOfWork.
        /// </summary>
        public SetorRepository SetorRepository
        {
            get
            {
                if (setorRepository == null)
                {
                    setorRepository = new SetorRepository(_context);
                }
                return setorRepository;
            }
        }
        /// <summary>
        /// Estoque alias; lazily built with _context.
        /// </summary>
        public SolicitacaoCompraRepository SolicitacaoCompraRepository
        {
            get
            {
                if (solicitacaoCompraRepository == null)
                {
                    solicitacaoCompraRepository = new SolicitacaoCompraRepository(_context);
                }
                return solicitacaoCompraRepository;
            }
        }
        /// <summary>
        /// Estoque alias; separate from the Financeiro TransferenciaContaRepository and the
        /// Patrimonio TransferenciaBemRepository.
        /// </summary>
        public TransferenciaEstoqueRepository TransferenciaEstoqueRepository
        {
            get
            {
                if (transferenciaEstoqueRepository == null)
                {
                    transferenciaEstoqueRepository = new TransferenciaEstoqueRepository(_context);
                }
                return transferenciaEstoqueRepository;
            }
        }
        /// <summary>
        /// The type name ends in RepositoryItem rather than ItemRepository; the alias and the
        /// property both use that spelling, and it maps to Repository.Estoque.
        /// </summary>
        public TransferenciaEstoqueRepositoryItem TransferenciaEstoqueRepositoryItem
        {
            get
            {
                if (transferenciaEstoqueRepositoryItem == null)
                {
                    transferenciaEstoqueRepositoryItem = new TransferenciaEstoqueRepositoryItem(_context);
                }
                return transferenciaEstoqueRepositoryItem;
            }
        }
        /// <summary>
        /// Estoque alias; FechamentoItemRepository below is separate.
        /// </summary>
        public FechamentoRepository FechamentoRepository
        {
            get
            {
                if (fechamentoRepository == null)
                {
                    fechamentoRepository = new FechamentoRepository(_context);
                }
                return fechamentoRepository;
            }
        }
        /// <summary>
        /// Estoque alias; cached after first read.
        /// </summary>
        public FechamentoItemRepository FechamentoItemRepository
        {
            get
            {
                if (fechamentoItemRepository == null)
                {
                    fechamentoItemRepository = new FechamentoItemRepository(_context);
                }
                return fechamentoItemRepository;
            }
        }
        /// <summary>
        /// The backing field is spelled contagemrepository in lower case; Estoque alias; built on
        /// first read.
        /// </summary>
        public ContagemRepository ContagemRepository
        {
            get
            {
                if (contagemrepository == null)
                {
                    contagemrepository = new ContagemRepository(_context);
                }
                return contagemrepository;
            }
        }
        /// <summary>
        /// EventoRepository is aliased to Repository.Evento.EventoRepository; distinct from
        /// EventoLogRepository and LogEventoRepository.
        /// </summary>
        public EventoRepository EventoRepository
        {
            get
            {
                if (eventoRepository == null)
                {
                    eventoRepository = new EventoRepository(_context);
                }
                return eventoRepository;
            }
        }
        /// <summary>
        /// Financeiro block begins: the alias maps BoletoArquivoRemessaRepository to
        /// Repository.Financeiro, as the aliases do for the properties through
        /// RegraRateioRepository.
        /// </summary>
        public BoletoArquivoRemessaRepository BoletoArquivoRemessaRepository
        {
            get
            {
                if (boletoArquivoRemessaRepository == null)
                {
                    boletoArquivoRemessaRepository = new BoletoArquivoRemessaRepository(_context);
                }
                return boletoArquivoRemessaRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; built on first read with the shared context.
        /// </summary>
        public BoletoRepository BoletoRepository
        {
            get
            {
                if (boletoRepository == null)
                {
                    boletoRepository = new BoletoRepository(_context);
                }
                return boletoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; shares the context with BoletoRepository so a boleto and its items
        /// save in one call.
        /// </summary>
        public BoletoItemRepository BoletoItemRepository
        {
            get
            {
                if (boletoItemRepository == null)
                {
                    boletoItemRepository = new BoletoItemRepository(_context);
                }
                return boletoItemRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; its field is declared with the full Repository.Financeiro name, which
        /// is the same type.
        /// </summary>
        public CartaoCreditoRepository CartaoCreditoRepository
        {
            get
            {
                if (cartaoCreditoRepository == null)
                {
                    cartaoCreditoRepository = new CartaoCreditoRepository(_context);
                }
                return cartaoCreditoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; cached in cartaoCreditoFaturaRepository.
        /// </summary>
        public CartaoCreditoFaturaRepository CartaoCreditoFaturaRepository
        {
            get
            {
                if (cartaoCreditoFaturaRepository == null)
                {
                    cartaoCreditoFaturaRepository = new CartaoCreditoFaturaRepository(_context);
                }
                return cartaoCreditoFaturaRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; lazily built.
        /// </summary>
        public CentroResultadoRepository CentroResultadoRepository
        {
            get
            {
                if (centroResultadoRepository == null)
                {
                    centroResultadoRepository = new CentroResultadoRepository(_context);
                }
                return centroResultadoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; separate from ComissaoFechamentoRepository, ContaComissaoRepository
        /// and PessoaComissaoRepository.
        /// </summary>
        public ComissaoRepository ComissaoRepository
        {
            get
            {
                if (comissaoRepository == null)
                {
                    comissaoRepository = new ComissaoRepository(_context);
                }
                return comissaoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; built on first read.
        /// </summary>
        public ComissaoFechamentoRepository ComissaoFechamentoRepository
        {
            get
            {
                if (comissaoFechamentoRepository == null)
                {
                    comissaoFechamentoRepository = new ComissaoFechamentoRepository(_context);
                }
                return comissaoFechamentoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; separate from ConciliacaoBancariaRepository and the Gerenciador
        /// EstabelecimentoConciliacaoRepository.
        /// </summary>
        public ConciliacaoFinanceiraRepository ConciliacaoFinanceiraRepository
        {
            get
            {
                if (conciliacaoFinanceiraRepository == null)
                {
                    conciliacaoFinanceiraRepository = new ConciliacaoFinanceiraRepository(_context);
                }
                return conciliacaoFinanceiraRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; created once per UnitOfWork.
        /// </summary>
        public CondicaoPagamentoRepository CondicaoPagamentoRepository
        {
            get
            {
                if (condicaoPagamentoRepository == null)
                {
                    condicaoPagamentoRepository = new CondicaoPagamentoRepository(_context);
                }
                return condicaoPagamentoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; cached in conferenciaRepository.
        /// </summary>
        public ConferenciaRepository ConferenciaRepository
        {
            get
            {
                if (conferenciaRepository == null)
                {
                    conferenciaRepository = new ConferenciaRepository(_context);
                }
                return conferenciaRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; the Conta repositories that follow each keep their own field but share
        /// this context.
        /// </summary>
        public ContaRepository ContaRepository
        {
            get
            {
                if (contaRepository == null)
                {
                    contaRepository = new ContaRepository(_context);
                }
                return contaRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; lazily built.
        /// </summary>
        public ContaComissaoRepository ContaComissaoRepository
        {
            get
            {
                if (contaComissaoRepository == null)
                {
                    contaComissaoRepository = new ContaComissaoRepository(_context);
                }
                return contaComissaoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; separate from RegraRateioRepository, which is named by full path.
        /// </summary>
        public ContaRateioRepository ContaRateioRepository
        {
            get
            {
                if (contaRateioRepository == null)
                {
                    contaRateioRepository = new ContaRateioRepository(_context);
                }
                return contaRateioRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; built on first read.
        /// </summary>
        public ContaPagamentoRepository ContaPagamentoRepository
        {
            get
            {
                if (contaPagamentoRepository == null)
                {
                    contaPagamentoRepository = new ContaPagamentoRepository(_context);
                }
                return contaPagamentoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; ContaFinanceiraAgenteCobradorRepository below is a separate instance.
        /// </summary>
        public ContaFinanceiraRepository ContaFinanceiraRepository
        {
            get
            {
                if (contaFinanceiraRepository == null)
                {
                    contaFinanceiraRepository = new ContaFinanceiraRepository(_context);
                }
                return contaFinanceiraRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; cached after first read.
        /// </summary>
        public ContaFinanceiraAgenteCobradorRepository ContaFinanceiraAgenteCobradorRepository
        {
            get
            {
                if (contaFinanceiraAgenteCobradorRepository == null)
                {
                    contaFinanceiraAgenteCobradorRepository = new ContaFinanceiraAgenteCobradorRepository(_context);
                }
                return contaFinanceiraAgenteCobradorRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; backing field is named dreModeloRepository.
        /// </summary>
        public DREModeloRepository DREModeloRepository
        {
            get
            {
                if (dreModeloRepository == null)
                {
                    dreModeloRepository = new DREModeloRepository(_context);
                }
                return dreModeloRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; lazily built on _context.
        /// </summary>
        public DescontoEncargoRepository DescontoEncargoRepository
        {
            get
            {
                if (descontoEncargoRepository == null)
                {
                    descontoEncargoRepository = new DescontoEncargoRepository(_context);
                }
                return descontoEncargoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; created once per UnitOfWork.
        /// </summary>
        public EstornoRepository EstornoRepository
        {
            get
            {
                if (estornoRepository == null)
                {
                    estornoRepository = new EstornoRepository(_context);
                }
                return estornoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; separate from CallCenterFormaPagamentoRepository,
        /// MarketPlaceFormaPagamentoRepository and MovimentoFormaPagamentoRepository.
        /// </summary>
        public FormaPagamentoRepository FormaPagamentoRepository
        {
            get
            {
                if (formaPagamentoRepository == null)
                {
                    formaPagamentoRepository = new FormaPagamentoRepository(_context);
                }
                return formaPagamentoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; built on first read.
        /// </summary>
        public NegociacaoRepository NegociacaoRepository
        {
            get
            {
                if (negociacaoRepository == null)
                {
                    negociacaoRepository = new NegociacaoRepository(_context);
                }
                return negociacaoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; PagamentoOnlineRepository below is separate.
        /// </summary>
        public PagamentoRepository PagamentoRepository
        {
            get
            {
                if (pagamentoRepository == null)
                {
                    pagamentoRepository = new PagamentoRepository(_context);
                }
                return pagamentoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; cached in pagamentoOnlineRepository.
        /// </summary>
        public PagamentoOnlineRepository PagamentoOnlineRepository
        {
            get
            {
                if (pagamentoOnlineRepository == null)
                {
                    pagamentoOnlineRepository = new PagamentoOnlineRepository(_context);
                }
                return pagamentoOnlineRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; lazily built.
        /// </summary>
        public PeriodoEncerramentoRepository PeriodoEncerramentoRepository
        {
            get
            {
                if (periodoEncerramentoRepository == null)
                {
                    periodoEncerramentoRepository = new PeriodoEncerramentoRepository(_context);
                }
                return periodoEncerramentoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; built with the context current at first read.
        /// </summary>
        public PlanoContaRepository PlanoContaRepository
        {
            get
            {
                if (planoContaRepository == null)
                {
                    planoContaRepository = new PlanoContaRepository(_context);
                }
                return planoContaRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; cached after first read.
        /// </summary>
        public ReciboAvulsoRepository ReciboAvulsoRepository
        {
            get
            {
                if (reciboAvulsoRepository == null)
                {
                    reciboAvulsoRepository = new ReciboAvulsoRepository(_context);
                }
                return reciboAvulsoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; separate from the Fiscal DocumentoRepository below.
        /// </summary>
        public TipoDocumentoRepository TipoDocumentoRepository
        {
            get
            {
                if (tipoDocumentoRepository == null)
                {
                    tipoDocumentoRepository = new TipoDocumentoRepository(_context);
                }
                return tipoDocumentoRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; built on first read.
        /// </summary>
        public TransferenciaContaRepository TransferenciaContaRepository
        {
            get
            {
                if (transferenciaContaRepository == null)
                {
                    transferenciaContaRepository = new TransferenciaContaRepository(_context);
                }
                return transferenciaContaRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; lazily built on the shared context.
        /// </summary>
        public ConciliacaoBancariaRepository ConciliacaoBancariaRepository
        {
            get
            {
                if (conciliacaoBancariaRepository == null)
                {
                    conciliacaoBancariaRepository = new ConciliacaoBancariaRepository(_context);
                }
                return conciliacaoBancariaRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; ChequeHistoricoRepository below shares the context, so a cheque and
        /// its history save together.
        /// </summary>
        public ChequeRepository ChequeRepository
        {
            get
            {
                if (chequeRepository == null)
                {
                    chequeRepository = new ChequeRepository(_context);
                }
                return chequeRepository;
            }
        }
        /// <summary>
        /// Financeiro alias; cached after first read.
        /// </summary>
        public ChequeHistoricoRepository ChequeHistoricoRepository
        {
            get
            {
                if (chequeHistoricoRepository == null)
                {
                    chequeHistoricoRepository = new ChequeHistoricoRepository(_context);
                }
                return chequeHistoricoRepository;
            }
        }
        /// <summary>
        /// No alias exists for this type, so the property and constructor use the full
        /// Repository.Financeiro path.
        /// </summary>
        public Repository.Financeiro.RegraRateioRepository RegraRateioRepository
        {
            get
            {
                if (regraRateioRepository == null)
                {
                    regraRateioRepository = new Repository.Financeiro.RegraRateioRepository(_context);
                }
                return regraRateioRepository;
            }
        }
        /// <summary>
        /// Fiscal block begins: DFEInutilizarRepository is aliased to Repository.Fiscal, as are the
        /// properties through TributoRepository and EquipamentoCFeRepository.
        /// </summary>
        public DFEInutilizarRepository DFEInutilizarRepository
        {
            get
            {
                if (dfeInutilizarRepository == null)
                {
                    dfeInutilizarRepository = new DFEInutilizarRepository(_context);
                }
                return dfeInutilizarRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; the Documento repositories below each keep their own field but share this
        /// context.
        /// </summary>
        public DocumentoRepository DocumentoRepository
        {
            get
            {
                if (documentoRepository == null)
                {
                    documentoRepository = new DocumentoRepository(_context);
                }
                return documentoRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; built on first read.
        /// </summary>
        public DocumentoCCERepository DocumentoCCERepository
        {
            get
            {
                if (documentoCCERepository == null)
                {
                    documentoCCERepository = new DocumentoCCERepository(_context);
                }
                return documentoCCERepository;
            }
        }
        /// <summary>
        /// Fiscal alias; cached in documentoItemRepository.
        /// </summary>
        public DocumentoItemRepository DocumentoItemRepository
        {
            get
            {
                if (documentoItemRepository == null)
                {
                    documentoItemRepository = new DocumentoItemRepository(_context);
                }
                return documentoItemRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; lazily built on _context.
        /// </summary>
        public DocumentoItemTributoRepository DocumentoItemTributoRepository
        {
            get
            {
                if (documentoItemTributoRepository == null)
                {
                    documentoItemTributoRepository = new DocumentoItemTributoRepository(_context);
                }
                return documentoItemTributoRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; separate from the other log repositories in this class.
        /// </summary>
        public DocumentoLogRepository DocumentoLogRepository
        {
            get
            {
                if (documentoLogRepository == null)
                {
                    documentoLogRepository = new DocumentoLogRepository(_context);
                }
                return documentoLogRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; built on first read.
        /// </summary>
        public DocumentoLoteRepository DocumentoLoteRepository
        {
            get
            {
                if (documentoLoteRepository == null)
                {
                    documentoLoteRepository = new DocumentoLoteRepository(_context);
                }
                return documentoLoteRepository;
            }
        }

        /// <summary>
        /// Fiscal alias; cached after first read.
        /// </summary>
        public DocumentoAIRPSRepository DocumentoAIRPSRepository
        {
            get
            {
                if (documentoAIRPSRepository == null)
                {
                    documentoAIRPSRepository = new DocumentoAIRPSRepository(_context);
                }
                return documentoAIRPSRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; created once per UnitOfWork.
        /// </summary>
        public DocumentoMovimentoRepository DocumentoMovimentoRepository
        {
            get
            {
                if (documentoMovimentoRepository == null)
                {
                    documentoMovimentoRepository = new DocumentoMovimentoRepository(_context);
                }
                return documentoMovimentoRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; separate from IntegracaoPOSRepository.
        /// </summary>
        public EquipamentoPOSRepository EquipamentoPOSRepository
        {
            get
            {
                if (equipamentoPOSRepository == null)
                {
                    equipamentoPOSRepository = new EquipamentoPOSRepository(_context);
                }
                return equipamentoPOSRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; lazily built.
        /// </summary>
        public FormulaTributoRepository FormulaTributoRepository
        {
            get
            {
                if (formulaTributoRepository == null)
                {
                    formulaTributoRepository = new FormulaTributoRepository(_context);
                }
                return formulaTributoRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; built on first read.
        /// </summary>
        public GrupoTributacaoRepository GrupoTributacaoRepository
        {
            get
            {
                if (grupoTributacaoRepository == null)
                {
                    grupoTributacaoRepository = new GrupoTributacaoRepository(_context);
                }
                return grupoTributacaoRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; InformacaoComplementarRepository below is separate.
        /// </summary>
        public InformacaoAdicionalRepository InformacaoAdicionalRepository
        {
            get
            {
                if (informacaoAdicionalRepository == null)
                {
                    informacaoAdicionalRepository = new InformacaoAdicionalRepository(_context);
                }
                return informacaoAdicionalRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; cached after first read.
        /// </summary>
        public InformacaoComplementarRepository InformacaoComplementarRepository
        {
            get
            {
                if (informacaoComplementarRepository == null)
                {
                    informacaoComplementarRepository = new InformacaoComplementarRepository(_context);
                }
                return informacaoComplementarRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; ManifestoLogRepository below shares the context.
        /// </summary>
        public ManifestoRepository ManifestoRepository
        {
            get
            {
                if (manifestoRepository == null)
                {
                    manifestoRepository = new ManifestoRepository(_context);
                }
                return manifestoRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; built on first read.
        /// </summary>
        public ManifestoLogRepository ManifestoLogRepository
        {
            get
            {
                if (manifestoLogRepository == null)
                {
                    manifestoLogRepository = new ManifestoLogRepository(_context);
                }
                return manifestoLogRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; lazily built.
        /// </summary>
        public NaturezaOperacaoRepository NaturezaOperacaoRepository
        {
            get
            {
                if (naturezaOperacaoRepository == null)
                {
                    naturezaOperacaoRepository = new NaturezaOperacaoRepository(_context);
                }
                return naturezaOperacaoRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; the Operacao repositories below each keep their own field.
        /// </summary>
        public OperacaoRepository OperacaoRepository
        {
            get
            {
                if (operacaoRepository == null)
                {
                    operacaoRepository = new OperacaoRepository(_context);
                }
                return operacaoRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; built on first read.
        /// </summary>
        public OperacaoInterestadualRepository OperacaoInterestadualRepository
        {
            get
            {
                if (operacaoInterestadualRepository == null)
                {
                    operacaoInterestadualRepository = new OperacaoInterestadualRepository(_context);
                }
                return operacaoInterestadualRepository;
            }
        }

        /// <summary>
        /// Fiscal alias; cached in operacaoUsuarioRepository.
        /// </summary>
        public OperacaoUsuarioRepository OperacaoUsuarioRepository
        {
            get
            {
                if (operacaoUsuarioRepository == null)
                {
                    operacaoUsuarioRepository = new OperacaoUsuarioRepository(_context);
                }
                return operacaoUsuarioRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; separate from RegraDescontoRepository and RegraPromocaoRepository.
        /// </summary>
        public RegraTributacaoRepository RegraTributacaoRepository
        {
            get
            {
                if (regraTributacaoRepository == null)
                {
                    regraTributacaoRepository = new RegraTributacaoRepository(_context);
                }
                return regraTributacaoRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; separate from the dbo TabelasSpedRepository and the Sped repositories.
        /// </summary>
        public SPEDFiscalRepository SPEDFiscalRepository
        {
            get
            {
                if (spedFiscalRepository == null)
                {
                    spedFiscalRepository = new SPEDFiscalRepository(_context);
                }
                return spedFiscalRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; built on first read.
        /// </summary>
        public TributoRepository TributoRepository
        {
            get
            {
                if (tributoRepository == null)
                {
                    tributoRepository = new TributoRepository(_context);
                }
                return tributoRepository;
            }
        }
        /// <summary>
        /// Fiscal alias; placed after TributoRepository but cached and built the same way.
        /// </summary>
        public EquipamentoCFeRepository EquipamentoCFeRepository
        {
            get
            {
                if (equipamentoCFeRepository == null)
                {
                    equipamentoCFeRepository = new EquipamentoCFeRepository(_context);
                }
                return equipamentoCFeRepository;
            }
        }
        /// <summary>
        /// VeiculoRepository is aliased to Repository.Frota.VeiculoRepository; its field uses the
        /// full name, which is the same type.
        /// </summary>
        public VeiculoRepository VeiculoRepository
        {
            get
            {
                if (veiculoRepository == null)
                {
                    veiculoRepository = new VeiculoRepository(_context);
                }
                return veiculoRepository;
            }
        }
        /// <summary>
        /// Gerencia block begins: AssinaturaRepository is aliased to Repository.Gerencia.
        /// </summary>
        public AssinaturaRepository AssinaturaRepository
        {
            get
            {
                if (assinaturaRepository == null)
                {
                    assinaturaRepository = new AssinaturaRepository(_context);
                }
                return assinaturaRepository;
            }
        }

        /// <summary>
        /// Gerencia alias; built on first read.
        /// </summary>
        public BannerRepository BannerRepository
        {
            get
            {
                if (bannerRepository == null)
                {
                    bannerRepository = new BannerRepository(_context);
                }
                return bannerRepository;
            }
        }
        /// <summary>
        /// Although it sits among Gerencia properties, the alias maps BaseDadosRepository to
        /// Repository.Movimentacao.
        /// </summary>
        public BaseDadosRepository BaseDadosRepository
        {
            get
            {
                if (baseDadosRepository == null)
                {
                    baseDadosRepository = new BaseDadosRepository(_context);
                }
                return baseDadosRepository;
            }
        }
        /// <summary>
        /// Gerencia alias; cached after first read.
        /// </summary>
        public InstrucoesRepository InstrucoesRepository
        {
            get
            {
                if (instrucoesRepository == null)
                {
                    instrucoesRepository = new InstrucoesRepository(_context);
                }
                return instrucoesRepository;
            }
        }
        /// <summary>
        /// Gerencia alias; lazily built.
        /// </summary>
        public ConcorrenteRepository ConcorrenteRepository
        {
            get
            {
                if (concorrenteRepository == null)
                {
                    concorrenteRepository = new ConcorrenteRepository(_context);
                }
                return concorrenteRepository;
            }
        }
        /// <summary>
        /// Gerencia alias; built on first read.
        /// </summary>
        public FonteRepository FonteRepository
        {
            get
            {
                if (fonteRepository == null)
                {
                    fonteRepository = new FonteRepository(_context);
                }
                return fonteRepository;
            }
        }
        /// <summary>
        /// Gerencia alias; a different type from the Crm FluxoTrabalhoRepository.
        /// </summary>
        public FluxoRepository FluxoRepository
        {
            get
            {
                if (fluxoRepository == null)
                {
                    fluxoRepository = new FluxoRepository(_context);
                }
                return fluxoRepository;
            }
        }
        /// <summary>
        /// Gerencia alias; cached in helpRepository.
        /// </summary>
        public HelpRepository HelpRepository
        {
            get
            {
                if (helpRepository == null)
                {
                    helpRepository = new HelpRepository(_context);
                }
                return helpRepository;
            }
        }
        /// <summary>
        /// Gerencia alias; built on first read.
        /// </summary>
        public LeadRepository LeadRepository
        {
            get
            {
                if (leadRepository == null)
                {
                    leadRepository = new LeadRepository(_context);
                }
                return leadRepository;
            }
        }
        /// <summary>
        /// Gerencia alias; the Licenca repositories below each keep their own field but share this
        /// context.
        /// </summary>
        public LicencaRepository LicencaRepository
        {
            get
            {
                if (licencaRepository == null)
                {
                    licencaRepository = new LicencaRepository(_context);
                }
                return licencaRepository;
            }
        }
        /// <summary>
        /// Gerencia alias; lazily built.
        /// </summary>
        public LicencaHistoricoTempoRepository LicencaHistoricoTempoRepository
        {
            get
            {
                if (licencaHistoricoTempoRepository == null)
                {
                    licencaHistoricoTempoRepository = new LicencaHistoricoTempoRepository(_context);
                }
                return licencaHistoricoTempoRepository;
            }
        }
        /// <summary>
        /// Gerencia alias; separate from the Seguranca ModuloRepository.
        /// </summary>
        public LicencaModuloRepository LicencaModuloRepository
        {
            get
            {
                if (licencaModuloRepository == null)
                {
                    licencaModuloRepository = new LicencaModuloRepository(_context);
                }
                return licencaModuloRepository;
            }
        }
        /// <summary>
        /// Gerencia alias; built on first read.
        /// </summary>
        public LicencaPeriodoRepository LicencaPeriodoRepository
        {
            get
            {
                if (licencaPeriodoRepository == null)
                {
                    licencaPeriodoRepository = new LicencaPeriodoRepository(_context);
                }
                return licencaPeriodoRepository;
            }
        }
        /// <summary>
        /// Gerencia alias; cached after first read.
        /// </summary>
        public LicencaTipoRepository LicencaTipoRepository
        {
            get
            {
                if (licencaTipoRepository == null)
                {
                    licencaTipoRepository = new LicencaTipoRepository(_context);
                }
                return licencaTipoRepository;
            }
        }
        /// <summary>
        /// The alias maps LogEventoRepository to Repository.Movimentacao, not Gerencia.
        /// </summary>
        public LogEventoRepository LogEventoRepository
        {
            get
            {
                if (logEventoRepository == null)
                {
                    logEventoRepository = new LogEventoRepository(_context);
                }
                return logEventoRepository;
            }
        }
        /// <summary>
        /// Gerencia alias; built on first read.
        /// </summary>
        public NoticiaRepository NoticiaRepository
        {
            get
            {
                if (noticiaRepository == null)
                {
                    noticiaRepository = new NoticiaRepository(_context);
                }
                return noticiaRepository;
            }
        }
        /// <summary>
        /// The alias maps RepresentanteRepository to Repository.Movimentacao.
        /// </summary>
        public RepresentanteRepository RepresentanteRepository
        {
            get
            {
                if (representanteRepository == null)
                {
                    representanteRepository = new RepresentanteRepository(_context);
                }
                return representanteRepository;
            }
        }
        /// <summary>
        /// Gerencia alias; a different type from the Crm TarefaRepository.
        /// </summary>
        public TarefasRepository TarefasRepository
        {
            get
            {
                if (tarefasRepository == null)
                {
                    tarefasRepository = new TarefasRepository(_context);
                }
                return tarefasRepository;
            }
        }
        /// <summary>
        /// The alias maps FaseVagaRepository to Repository.GP.
        /// </summary>
        public FaseVagaRepository FaseVagaRepository
        {
            get
            {
                if (faseVagaRepository == null)
                {
                    faseVagaRepository = new FaseVagaRepository(_context);
                }
                return faseVagaRepository;
            }
        }

        /// <summary>
        /// Manufatura block begins: ManufaturaAreaRepository is aliased to Repository.Manufatura,
        /// separate from the Delivery AreaRepository.
        /// </summary>
        public ManufaturaAreaRepository ManufaturaAreaRepository
        {
            get
            {
                if (manufaturaAreaRepository == null)
                {
                    manufaturaAreaRepository = new ManufaturaAreaRepository(_context);
                }
                return manufaturaAreaRepository;
            }
        }
        /// <summary>
        /// Manufatura alias; built on first read.
        /// </summary>
        public ManufaturaMotivoCancelamentoRepository ManufaturaMotivoCancelamentoRepository
        {
            get
            {
                if (manufaturaMotivoCancelamentoRepository == null)
                {
                    manufaturaMotivoCancelamentoRepository = new ManufaturaMotivoCancelamentoRepository(_context);
                }
                return manufaturaMotivoCancelamentoRepository;
            }
        }
        /// <summary>
        /// Manufatura alias; separate from the Crm and OrdemServico priority repositories.
        /// </summary>
        public ManufaturaPrioridadeRepository ManufaturaPrioridadeRepository
        {
            get
            {
                if (manufaturaPrioridadeRepository == null)
                {
                    manufaturaPrioridadeRepository = new ManufaturaPrioridadeRepository(_context);
                }
                return manufaturaPrioridadeRepository;
            }
        }
        /// <summary>
        /// Manufatura alias; ModeloLoteOrdemProducaoRepository below is separate.
        /// </summary>
        public ModeloOrdemProducaoRepository ModeloOrdemProducaoRepository
        {
            get
            {
                if (modeloOrdemProducaoRepository == null)
                {
                    modeloOrdemProducaoRepository = new ModeloOrdemProducaoRepository(_context);
                }
                return modeloOrdemProducaoRepository;
            }
        }
        /// <summary>
        /// Manufatura alias; cached after first read.
        /// </summary>
        public ModeloLoteOrdemProducaoRepository ModeloLoteOrdemProducaoRepository
        {
            get
            {
                if (modeloLoteOrdemProducaoRepository == null)
                {
                    modeloLoteOrdemProducaoRepository = new ModeloLoteOrdemProducaoRepository(_context);
                }
                return modeloLoteOrdemProducaoRepository;
            }
        }
        /// <summary>
        /// Manufatura alias; built on first read.
        /// </summary>
        public OrdemProducaoRepository OrdemProducaoRepository
        {
            get
            {
                if (ordemProducaoRepository == null)
                {
                    ordemProducaoRepository = new OrdemProducaoRepository(_context);
                }
                return ordemProducaoRepository;
            }
        }
        /// <summary>
        /// Manufatura alias; lazily built.
        /// </summary>
        public RecursoProducaoRepository RecursoProducaoRepository
        {
            get
            {
                if (recursoProducaoRepository == null)
                {
                    recursoProducaoRepository = new RecursoProducaoRepository(_context);
                }
                return recursoProducaoRepository;
            }
        }

        /// <summary>
        /// Movimentacao block begins: although its name mentions production, the alias maps
        /// AcompanhamentoProducaoRepository to Repository.Movimentacao.
        /// </summary>
        public AcompanhamentoProducaoRepository AcompanhamentoProducaoRepository
        {
            get
            {
                if (acompanhamentoProducaoRepository == null)
                {
                    acompanhamentoProducaoRepository = new AcompanhamentoProducaoRepository(_context);
                }
                return acompanhamentoProducaoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; separate from BairroRepository.
        /// </summary>
        public BairroEstabelecimentoRepository BairroEstabelecimentoRepository
        {
            get
            {
                if (bairroEstabelecimentoRepository == null)
                {
                    bairroEstabelecimentoRepository = new BairroEstabelecimentoRepository(_context);
                }
                return bairroEstabelecimentoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; CaixaHistoricoRepository further down shares this context.
        /// </summary>
        public CaixaRepository CaixaRepository
        {
            get
            {
                if (caixaRepository == null)
                {
                    caixaRepository = new CaixaRepository(_context);
                }
                return caixaRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public CallCenterFormaPagamentoRepository CallCenterFormaPagamentoRepository
        {
            get
            {
                if (callCenterFormaPagamentoRepository == null)
                {
                    callCenterFormaPagamentoRepository = new CallCenterFormaPagamentoRepository(_context);
                }
                return callCenterFormaPagamentoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; separate from SubCategoriaRepository.
        /// </summary>
        public CategoriaRepository CategoriaRepository
        {
            get
            {
                if (categoriaRepository == null)
                {
                    categoriaRepository = new CategoriaRepository(_context);
                }
                return categoriaRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; cached after first read.
        /// </summary>
        public ColetagemRepository ColetagemRepository
        {
            get
            {
                if (coletagemRepository == null)
                {
                    coletagemRepository = new ColetagemRepository(_context);
                }
                return coletagemRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public CorRepository CorRepository
        {
            get
            {
                if (corRepository == null)
                {
                    corRepository = new CorRepository(_context);
                }
                return corRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; lazily built.
        /// </summary>
        public CupomRepository CupomRepository
        {
            get
            {
                if (cupomRepository == null)
                {
                    cupomRepository = new CupomRepository(_context);
                }
                return cupomRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; separate from ItemEstoqueRepository and the Estoque-namespace
        /// repositories above.
        /// </summary>
        public EstoqueRepository EstoqueRepository
        {
            get
            {
                if (estoqueRepository == null)
                {
                    estoqueRepository = new EstoqueRepository(_context);
                }
                return estoqueRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public FabricanteRepository FabricanteRepository
        {
            get
            {
                if (fabricanteRepository == null)
                {
                    fabricanteRepository = new FabricanteRepository(_context);
                }
                return fabricanteRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; cached after first read.
        /// </summary>
        public FrenteCaixaRepository FrenteCaixaRepository
        {
            get
            {
                if (frenteCaixaRepository == null)
                {
                    frenteCaixaRepository = new FrenteCaixaRepository(_context);
                }
                return frenteCaixaRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public GradeRepository GradeRepository
        {
            get
            {
                if (gradeRepository == null)
                {
                    gradeRepository = new GradeRepository(_context);
                }
                return gradeRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; the Item repositories below each keep their own field but share this
        /// context.
        /// </summary>
        public ItemRepository ItemRepository
        {
            get
            {
                if (itemRepository == null)
                {
                    itemRepository = new ItemRepository(_context);
                }
                return itemRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; lazily built.
        /// </summary>
        public ItemComposicaoRepository ItemComposicaoRepository
        {
            get
            {
                if (itemComposicaoRepository == null)
                {
                    itemComposicaoRepository = new ItemComposicaoRepository(_context);
                }
                return itemComposicaoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public ItemEstoqueRepository ItemEstoqueRepository
        {
            get
            {
                if (itemEstoqueRepository == null)
                {
                    itemEstoqueRepository = new ItemEstoqueRepository(_context);
                }
                return itemEstoqueRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; cached in itemGTINRepository.
        /// </summary>
        public ItemGTINRepository ItemGTINRepository
        {
            get
            {
                if (itemGTINRepository == null)
                {
                    itemGTINRepository = new ItemGTINRepository(_context);
                }
                return itemGTINRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public MarcaRepository MarcaRepository
        {
            get
            {
                if (marcaRepository == null)
                {
                    marcaRepository = new MarcaRepository(_context);
                }
                return marcaRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; the MarketPlace repositories below are separate instances.
        /// </summary>
        public MarketPlaceRepository MarketPlaceRepository
        {
            get
            {
                if (marketPlaceRepository == null)
                {
                    marketPlaceRepository = new MarketPlaceRepository(_context);
                }
                return marketPlaceRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; lazily built.
        /// </summary>
        public MarketPlaceFormaPagamentoRepository MarketPlaceFormaPagamentoRepository
        {
            get
            {
                if (marketPlaceFormaPagamentoRepository == null)
                {
                    marketPlaceFormaPagamentoRepository = new MarketPlaceFormaPagamentoRepository(_context);
                }
                return marketPlaceFormaPagamentoRepository;
            }
        }

        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public MarketPlacePedidoRepository MarketPlacePedidoRepository
        {
            get
            {
                if (marketPlacePedidoRepository == null)
                {
                    marketPlacePedidoRepository = new MarketPlacePedidoRepository(_context);
                }
                return marketPlacePedidoRepository;
            }
        }

        /// <summary>
        /// Movimentacao alias; cached after first read.
        /// </summary>
        public MedidaRepository MedidaRepository
        {
            get
            {
                if (medidaRepository == null)
                {
                    medidaRepository = new MedidaRepository(_context);
                }
                return medidaRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; separate from MenuBiRepository and the Gerenciador MenuRepository.
        /// </summary>
        public MenuMovimentacaoRepository MenuMovimentacaoRepository
        {
            get
            {
                if (menuMovimentacaoRepository == null)
                {
                    menuMovimentacaoRepository = new MenuMovimentacaoRepository(_context);
                }
                return menuMovimentacaoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public MenuEstabelecimentoRepository MenuEstabelecimentoRepository
        {
            get
            {
                if (menuEstabelecimentoRepository == null)
                {
                    menuEstabelecimentoRepository = new MenuEstabelecimentoRepository(_context);
                }
                return menuEstabelecimentoRepository;
            }
        }
        
        /// <summary>
        /// Movimentacao alias; separate from the Delivery MetaProjecaoRepository.
        /// </summary>
        public MetaRepository MetaRepository
        {
            get
            {
                if (metaRepository == null)
                {
                    metaRepository = new MetaRepository(_context);
                }
                return metaRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; the Movimento repositories below each keep their own field but share
        /// this context.
        /// </summary>
        public MovimentoRepository MovimentoRepository
        {
            get
            {
                if (movimentoRepository == null)
                {
                    movimentoRepository = new MovimentoRepository(_context);
                }
                return movimentoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; lazily built.
        /// </summary>
        public MovimentoItemRepository MovimentoItemRepository
        {
            get
            {
                if (movimentoItemRepository == null)
                {
                    movimentoItemRepository = new MovimentoItemRepository(_context);
                }
                return movimentoItemRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public MovimentoFormaPagamentoRepository MovimentoFormaPagamentoRepository
        {
            get
            {
                if (movimentoFormaPagamentoRepository == null)
                {
                    movimentoFormaPagamentoRepository = new MovimentoFormaPagamentoRepository(_context);
                }
                return movimentoFormaPagamentoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; cached after first read.
        /// </summary>
        public MovimentoFormaPagamentoTEFRepository MovimentoFormaPagamentoTEFRepository
        {
            get
            {
                if (movimentoFormaPagamentoTEFRepository == null)
                {
                    movimentoFormaPagamentoTEFRepository = new MovimentoFormaPagamentoTEFRepository(_context);
                }
                return movimentoFormaPagamentoTEFRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; separate from TrocaDevolucaoMotivoRepository and
        /// ManufaturaMotivoCancelamentoRepository.
        /// </summary>
        public MovimentoMotivoRepository MovimentoMotivoRepository
        {
            get
            {
                if (movimentoMotivoRepository == null)
                {
                    movimentoMotivoRepository = new MovimentoMotivoRepository(_context);
                }
                return movimentoMotivoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public OrcamentoRepository OrcamentoRepository
        {
            get
            {
                if (orcamentoRepository == null)
                {
                    orcamentoRepository = new OrcamentoRepository(_context);
                }
                return orcamentoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; lazily built.
        /// </summary>
        public OrdemServicoPrioridadeRepository OrdemServicoPrioridadeRepository
        {
            get
            {
                if (ordemServicoPrioridadeRepository == null)
                {
                    ordemServicoPrioridadeRepository = new OrdemServicoPrioridadeRepository(_context);
                }
                return ordemServicoPrioridadeRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public OrdemServicoStatusRepository OrdemServicoStatusRepository
        {
            get
            {
                if (ordemServicoStatusRepository == null)
                {
                    ordemServicoStatusRepository = new OrdemServicoStatusRepository(_context);
                }
                return ordemServicoStatusRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; separate from RegraPromocaoRepository.
        /// </summary>
        public PromocaoRepository PromocaoRepository
        {
            get
            {
                if (promocaoRepository == null)
                {
                    promocaoRepository = new PromocaoRepository(_context);
                }
                return promocaoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; separate from ItemPrecoRepository and AtualizaPrecoRepository.
        /// </summary>
        public PrecoRepository PrecoRepository
        {
            get
            {
                if (precoRepository == null)
                {
                    precoRepository = new PrecoRepository(_context);
                }
                return precoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public RegiaoAtendimentoRepository RegiaoAtendimentoRepository
        {
            get
            {
                if (regiaoAtendimentoRepository == null)
                {
                    regiaoAtendimentoRepository = new RegiaoAtendimentoRepository(_context);
                }
                return regiaoAtendimentoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; cached after first read.
        /// </summary>
        public ReceitaRepository ReceitaRepository
        {
            get
            {
                if (receitaRepository == null)
                {
                    receitaRepository = new ReceitaRepository(_context);
                }
                return receitaRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public RegraDescontoRepository RegraDescontoRepository
        {
            get
            {
                if (regraDescontoRepository == null)
                {
                    regraDescontoRepository = new RegraDescontoRepository(_context);
                }
                return regraDescontoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; lazily built.
        /// </summary>
        public RegraPromocaoRepository RegraPromocaoRepository
        {
            get
            {
                if (regraPromocaoRepository == null)
                {
                    regraPromocaoRepository = new RegraPromocaoRepository(_context);
                }
                return regraPromocaoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public RomaneioRepository RomaneioRepository
        {
            get
            {
                if (romaneioRepository == null)
                {
                    romaneioRepository = new RomaneioRepository(_context);
                }
                return romaneioRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; cached after first read.
        /// </summary>
        public SecaoRepository SecaoRepository
        {
            get
            {
                if (secaoRepository == null)
                {
                    secaoRepository = new SecaoRepository(_context);
                }
                return secaoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public SubCategoriaRepository SubCategoriaRepository
        {
            get
            {
                if (subCategoriaRepository == null)
                {
                    subCategoriaRepository = new SubCategoriaRepository(_context);
                }
                return subCategoriaRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; lazily built.
        /// </summary>
        public TamanhoRepository TamanhoRepository
        {
            get
            {
                if (tamanhoRepository == null)
                {
                    tamanhoRepository = new TamanhoRepository(_context);
                }
                return tamanhoRepository;
            }
        }
        
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public TaraRepository TaraRepository
        {
            get
            {
                if (taraRepository == null)
                {
                    taraRepository = new TaraRepository(_context);
                }
                return taraRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; ItemPrecoHistoricoRepository further down shares the context.
        /// </summary>
        public ItemPrecoRepository ItemPrecoRepository
        {
            get
            {
                if (itemPrecoRepository == null)
                {
                    itemPrecoRepository = new ItemPrecoRepository(_context);
                }
                return itemPrecoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; TrocaDevolucaoMotivoRepository below is separate.
        /// </summary>
        public TrocaDevolucaoRepository TrocaDevolucaoRepository
        {
            get
            {
                if (trocaDevolucaoRepository == null)
                {
                    trocaDevolucaoRepository = new TrocaDevolucaoRepository(_context);
                }
                return trocaDevolucaoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public TrocaDevolucaoMotivoRepository TrocaDevolucaoMotivoRepository
        {
            get
            {
                if (trocaDevolucaoMotivoRepository == null)
                {
                    trocaDevolucaoMotivoRepository = new TrocaDevolucaoMotivoRepository(_context);
                }
                return trocaDevolucaoMotivoRepository;
            }
        }
        
        /// <summary>
        /// Movimentacao alias; AtualizaPrecoItemRepository below shares the context.
        /// </summary>
        public AtualizaPrecoRepository AtualizaPrecoRepository
        {
            get
            {
                if (atualizaPrecoRepository == null)
                {
                    atualizaPrecoRepository = new AtualizaPrecoRepository(_context);
                }
                return atualizaPrecoRepository;
            }
        }
        
        /// <summary>
        /// Movimentacao alias; cached after first read.
        /// </summary>
        public AtualizaPrecoItemRepository AtualizaPrecoItemRepository
        {
            get
            {
                if (atualizaPrecoItemRepository == null)
                {
                    atualizaPrecoItemRepository = new AtualizaPrecoItemRepository(_context);
                }
                return atualizaPrecoItemRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; built on first read.
        /// </summary>
        public ItemPrecoHistoricoRepository ItemPrecoHistoricoRepository
        {
            get
            {
                if (itemPrecoHistoricoRepository == null)
                {
                    itemPrecoHistoricoRepository = new ItemPrecoHistoricoRepository(_context);
                }
                return itemPrecoHistoricoRepository;
            }
        }
        /// <summary>
        /// Movimentacao alias; last property in the Movimentacao block.
        /// </summary>
        public CaixaHistoricoRepository CaixaHistoricoRepository
        {
            get
            {
                if (caixaHistoricoRepository == null)
                {
                    caixaHistoricoRepository = new CaixaHistoricoRepository(_context);
                }
                return caixaHistoricoRepository;
            }
        }
        /// <summary>
        /// Patrimonio block begins: DesativarBemRepository is aliased to Repository.Patrimonio.
        /// </summary>
        public DesativarBemRepository DesativarBemRepository
        {
            get
            {
                if (desativarBemRepository == null)
                {
                    desativarBemRepository = new DesativarBemRepository(_context);
                }
                return desativarBemRepository;
            }
        }

        /// <summary>
        /// Patrimonio alias; built on first read.
        /// </summary>
        public ReativarBemRepository ReativarBemRepository
        {
            get
            {
                if (reativarBemRepository == null)
                {
                    reativarBemRepository = new ReativarBemRepository(_context);
                }
                return reativarBemRepository;
            }
        }

        /// <summary>
        /// Patrimonio alias; separate from the Aeb AmbienteRepository.
        /// </summary>
        public PatrimonioAmbienteRepository PatrimonioAmbienteRepository
        {
            get
            {
                if (patrimonioAmbienteRepository == null)
                {
                    patrimonioAmbienteRepository = new PatrimonioAmbienteRepository(_context);
                }
                return patrimonioAmbienteRepository;
            }
        }
        /// <summary>
        /// Patrimonio alias; cached after first read.
        /// </summary>
        public TransferenciaBemRepository TransferenciaBemRepository
        {
            get
            {
                if (transferenciaBemRepository == null)
                {
                    transferenciaBemRepository = new TransferenciaBemRepository(_context);
                }
                return transferenciaBemRepository;
            }
        }
        /// <summary>
        /// The property is named InstalacaoRepository but returns PdvInstalacaoRepository, the
        /// alias for Repository.Pdv.InstalacaoRepository; its backing field is named
        /// instalacaoRepository.
        /// </summary>
        public PdvInstalacaoRepository InstalacaoRepository
        {
            get
            {
                if (instalacaoRepository == null)
                {
                    instalacaoRepository = new PdvInstalacaoRepository(_context);
                }
                return instalacaoRepository;
            }
        }
        /// <summary>
        /// The alias maps MalaDiretaRepository to Repository.Pdv; built on first read.
        /// </summary>
        public MalaDiretaRepository MalaDiretaRepository
        {
            get
            {
                if (malaDiretaRepository == null)
                {
                    malaDiretaRepository = new MalaDiretaRepository(_context);
                }
                return malaDiretaRepository;
            }
        }
        /// <summary>
        /// Pdv alias; cached after first read.
        /// </summary>
        public MensagemFilaRepository MensagemFilaRepository
        {
            get
            {
                if (mensagemFilaRepository == null)
                {
                    mensagemFilaRepository = new MensagemFilaRepository(_context);
                }
                return mensagemFilaRepository;
            }
        }
        /// <summary>
        /// Pdv alias; built on first read.
        /// </summary>
        public ParametroRepository ParametroRepository
        {
            get
            {
                if (parametroRepository == null)
                {
                    parametroRepository = new ParametroRepository(_context);
                }
                return parametroRepository;
            }
        }
        /// <summary>
        /// Pdv alias; lazily built.
        /// </summary>
        public SincronizadorLogRepository SincronizadorLogRepository
        {
            get
            {
                if (sincronizadorLogRepository == null)
                {
                    sincronizadorLogRepository = new SincronizadorLogRepository(_context);
                }
                return sincronizadorLogRepository;
            }
        }
        /// <summary>
        /// The alias maps FeriadoRepository to Repository.Ponto; built on first read.
        /// </summary>
        public FeriadoRepository FeriadoRepository
        {
            get
            {
                if (feriadoRepository == null)
                {
                    feriadoRepository = new FeriadoRepository(_context);
                }
                return feriadoRepository;
            }
        }
        /// <summary>
        /// Ponto alias; separate from the Delivery HorarioFuncionamentoRepository.
        /// </summary>
        public HorarioRepository HorarioRepository
        {
            get
            {
                if (horarioRepository == null)
                {
                    horarioRepository = new HorarioRepository(_context);
                }
                return horarioRepository;
            }
        }
        /// <summary>
        /// Ponto alias; cached after first read.
        /// </summary>
        public JornadaTrabalhoRepository JornadaTrabalhoRepository
        {
            get
            {
                if (jornadaTrabalhoRepository == null)
                {
                    jornadaTrabalhoRepository = new JornadaTrabalhoRepository(_context);
                }
                return jornadaTrabalhoRepository;
            }
        }
        /// <summary>
        /// The alias maps OrganogramaRepository to Repository.RH; built on first read.
        /// </summary>
        public OrganogramaRepository OrganogramaRepository
        {
            get
            {
                if (organogramaRepository == null)
                {
                    organogramaRepository = new OrganogramaRepository(_context);
                }
                return organogramaRepository;
            }
        }
        /// <summary>
        /// Seguranca block begins: AuditoriaRepository is aliased to Repository.Seguranca.
        /// </summary>
        public AuditoriaRepository AuditoriaRepository
        {
            get
            {
                if (auditoriaRepository == null)
                {
                    auditoriaRepository = new AuditoriaRepository(_context);
                }
                return auditoriaRepository;
            }
        }
        /// <summary>
        /// Seguranca alias; built on first read.
        /// </summary>
        public AutorizacaoRepository AutorizacaoRepository
        {
            get
            {
                if (autorizacaoRepository == null)
                {
                    autorizacaoRepository = new AutorizacaoRepository(_context);
                }
                return autorizacaoRepository;
            }
        }
        /// <summary>
        /// Seguranca alias; cached after first read.
        /// </summary>
        public AutorizavelRepository AutorizavelRepository
        {
            get
            {
                if (autorizavelRepository == null)
                {
                    autorizavelRepository = new AutorizavelRepository(_context);
                }
                return autorizavelRepository;
            }
        }
        /// <summary>
        /// Unlike the other properties it builds nothing: it returns the instance given to the
        /// three-argument constructor, or null when either of the other constructors was used.
        /// </summary>
        public GrupoPermissaoRepository GrupoPermissaoRepository
        {
            get
            {
                return _grupoPermissao;
            }
        }
        /// <summary>
        /// Seguranca alias; separate from EventoLogRepository, LogEventoRepository and
        /// DocumentoLogRepository.
        /// </summary>
        public LogRepository LogRepository
        {
            get
            {
                if (logRepository == null)
                {
                    logRepository = new LogRepository(_context);
                }
                return logRepository;
            }
        }
        /// <summary>
        /// Seguranca alias; separate from LicencaModuloRepository.
        /// </summary>
        public ModuloRepository ModuloRepository
        {
            get
            {
                if (moduloRepository == null)
                {
                    moduloRepository = new ModuloRepository(_context);
                }
                return moduloRepository;
            }
        }
        /// <summary>
        /// Returns the instance given to the three-argument constructor, or null under the other
        /// constructors; it is never built lazily on _context.
        /// </summary>
        public UsuarioRepository UsuarioRepository
        {
            get
            {
                return _usuario;
            }
        }
        /// <summary>
        /// Sped block begins: CestRepository is aliased to Repository.Sped.
        /// </summary>
        public CestRepository CestRepository
        {
            get
            {
                if (cestRepository == null)
                {
                    cestRepository = new CestRepository(_context);
                }
                return cestRepository;
            }
        }
        /// <summary>
        /// Sped alias; backing field is named cFOPRepository.
        /// </summary>
        public CFOPRepository CFOPRepository
        {
            get
            {
                if (cFOPRepository == null)
                {
                    cFOPRepository = new CFOPRepository(_context);
                }
                return cFOPRepository;
            }
        }
        /// <summary>
        /// Sped alias; built on first read.
        /// </summary>
        public CodigoEnquadramentoRepository CodigoEnquadramentoRepository
        {
            get
            {
                if (codigoEnquadramentoRepository == null)
                {
                    codigoEnquadramentoRepository = new CodigoEnquadramentoRepository(_context);
                }
                return codigoEnquadramentoRepository;
            }
        }
        /// <summary>
        /// Sped alias; cached after first read.
        /// </summary>
        public GeneroFiscalRepository GeneroFiscalRepository
        {
            get
            {
                if (generoFiscalRepository == null)
                {
                    generoFiscalRepository = new GeneroFiscalRepository(_context);
                }
                return generoFiscalRepository;
            }
        }
        /// <summary>
        /// Sped alias; built on first read.
        /// </summary>
        public InventarioRepository InventarioRepository
        {
            get
            {
                if (inventarioRepository == null)
                {
                    inventarioRepository = new InventarioRepository(_context);
                }
                return inventarioRepository;
            }
        }        
        /// <summary>
        /// Sped alias; backing field is named nbsRepository.
        /// </summary>
        public NBSRepository NBSRepository
        {
            get
            {
                if (nbsRepository == null)
                {
                    nbsRepository = new NBSRepository(_context);
                }
                return nbsRepository;
            }
        }
        /// <summary>
        /// Sped alias; backing field is named ncmRepository.
        /// </summary>
        public NCMRepository NCMRepository
        {
            get
            {
                if (ncmRepository == null)
                {
                    ncmRepository = new NCMRepository(_context);
                }
                return ncmRepository;
            }
        }
        /// <summary>
        /// Sped alias; built on first read.
        /// </summary>
        public SituacaoTributariaRepository SituacaoTributariaRepository
        {
            get
            {
                if (situacaoTributariaRepository == null)
                {
                    situacaoTributariaRepository = new SituacaoTributariaRepository(_context);
                }
                return situacaoTributariaRepository;
            }
        }
       
        /// <summary>
        /// Sped alias; backing field is spelled ibptimpostosRepository in lower case.
        /// </summary>
        public IBPTImpostosRepository IBPTImpostosRepository
        {
            get
            {
                if (ibptimpostosRepository == null)
                {
                    ibptimpostosRepository = new IBPTImpostosRepository(_context);
                }
                return ibptimpostosRepository;
            }
        }
        /// <summary>
        /// Sped alias; separate from IBPTImpostosRepository above.
        /// </summary>
        public IBPTRepository IBPTRepository
        {
            get
            {
                if (ibptRepository == null)
                {
                    ibptRepository = new IBPTRepository(_context);
                }
                return ibptRepository;
            }
        }

        public Object Servico { get; set; }

       

        /// <summary>
        /// The alias maps GerenciadorCargaTrabalhoRepository to
        /// Repository.Gerenciador.CargaTrabalhoRepository, while the property itself is named
        /// CargaTrabalhoRepository.
        /// </summary>
        public GerenciadorCargaTrabalhoRepository CargaTrabalhoRepository
        {
            get
            {
                if (cargaTrabalhoRepository == null)
                {
                    cargaTrabalhoRepository = new GerenciadorCargaTrabalhoRepository(_context);
                }

                return cargaTrabalhoRepository;
            }
        }

        /// <summary>
        /// Gerenciador types are named by full path; separate from the Financeiro
        /// ConciliacaoFinanceiraRepository and ConciliacaoBancariaRepository.
        /// </summary>
        public Repository.Gerenciador.EstabelecimentoConciliacaoRepository EstabelecimentoConciliacaoRepository
        {
            get
            {
                if (estabelecimentoConciliacaoRepository == null)
                {
                    estabelecimentoConciliacaoRepository = new Repository.Gerenciador.EstabelecimentoConciliacaoRepository(_context);
                }

                return estabelecimentoConciliacaoRepository;
            }
        }

        /// <summary>
        /// Full Gerenciador path; separate from EmpresaRepository and
        /// EmpresaConfiguracaoRepository.
        /// </summary>
        public Repository.Gerenciador.EmpresaGerenciadorRepository EmpresaGerenciadorRepository
        {
            get
            {
                if (empresaGerenciadorRepository == null)
                {
                    empresaGerenciadorRepository = new Repository.Gerenciador.EmpresaGerenciadorRepository(_context);
                }

                return empresaGerenciadorRepository;
            }
        }

        /// <summary>
        /// Full Gerenciador path; separate from the unaliased DispositivoRepository.
        /// </summary>
        public Repository.Gerenciador.DispositivoGerenciadorRepository DispositivoGerenciadorRepository
        {
            get
            {
                if (dispositivoGerenciadorRepository == null)
                {
                    dispositivoGerenciadorRepository = new Repository.Gerenciador.DispositivoGerenciadorRepository(_context);
                }
                return dispositivoGerenciadorRepository;
            }
        }

        /// <summary>
        /// Full Gerenciador path; built on first read.
        /// </summary>
        public Repository.Gerenciador.GerenciadorConfiguracaoRepository GerenciadorConfiguracaoRepository
        {
            get
            {
                if (gerenciadorConfiguracaoRepository == null)
                {
                    gerenciadorConfiguracaoRepository = new Repository.Gerenciador.GerenciadorConfiguracaoRepository(_context);
                }

                return gerenciadorConfiguracaoRepository;
            }
        }

        /// <summary>
        /// Full Gerenciador path; separate from MenuBiRepository and MenuMovimentacaoRepository.
        /// </summary>
        public Repository.Gerenciador.MenuRepository MenuRepository
        {
            get
            {
                if (menuRepository == null)
                {
                    menuRepository = new Repository.Gerenciador.MenuRepository(_context);
                }

                return menuRepository;
            }
        }

        /// <summary>
        /// Full Gerenciador path; cached after first read.
        /// </summary>
        public Repository.Gerenciador.DocumentoFiscalFilaRepository DocumentoFiscalFilaRepository
        {
            get
            {
                if (documentoFiscalFilaRepository == null)
                {
                    documentoFiscalFilaRepository = new Repository.Gerenciador.DocumentoFiscalFilaRepository(_context);
                }

                return documentoFiscalFilaRepository;
            }
        }

        /// <summary>
        /// Uses the full Repository.Empresa path even though an alias for the same type exists at
        /// the top.
        /// </summary>
        public Repository.Empresa.EmpresaConfiguracaoRepository EmpresaConfiguracaoRepository
        {
            get
            {
                if (empresaConfiguracaoRepository == null)
                {
                    empresaConfiguracaoRepository = new Repository.Empresa.EmpresaConfiguracaoRepository(_context);
                }
                return empresaConfiguracaoRepository;
            }
        }
        
        /// <summary>
        /// Named by the full Repository.Conciliador path; built on first read.
        /// </summary>
        public Repository.Conciliador.IfoodRepository IfoodRepository
        {
            get
            {
                if (ifoodRepository == null)
                {
                    ifoodRepository = new Repository.Conciliador.IfoodRepository(_context);
                }
                return ifoodRepository;
            }
        }

        #endregion
        
        /// <summary>
        /// Public and mutable, so callers can use the context directly or reassign it, and
        /// InstanceContext replaces it; each lazy getter and Generic&lt;T&gt; read it at the moment
        /// they construct a repository, not before.
        /// </summary>
        public EntitiesContext _context;
        /// <summary>
        /// Guards Dispose(bool) so the context is disposed at most once; it is set after the first
        /// call whatever disposing was.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Cache for Generic&lt;T&gt;, created on first use. Keys are full type names, and values
        /// are GenericRepository&lt;T&gt; instances stored as object.
        /// </summary>
        private Dictionary<string, object> repositories;
        /// <summary>
        /// Readonly, so only a constructor can set it; only the three-argument constructor does,
        /// leaving it null otherwise.
        /// </summary>
        private readonly UsuarioRepository _usuario;
        /// <summary>
        /// Same rule as _usuario: set only by the three-argument constructor and returned as is by
        /// GrupoPermissaoRepository.
        /// </summary>
        private readonly GrupoPermissaoRepository _grupoPermissao;
        /// <summary>
        /// Backing fields from here on are null until their property is first read; none is cleared
        /// later, so each keeps its repository for the life of this object.
        /// </summary>
        private Repository.Aeb.AmbienteRepository ambienteRepository;
        private Repository.Aeb.AtendimentoTipoRepository atendimentoTipoRepository;
        private Repository.Aeb.AtendimentoAebRepository atendimentoAebRepository;
        private Repository.Aeb.ObservacaoRepository observacaoRepository;
        private Repository.Aeb.PedidoRepository pedidoRepository;
        private Repository.Aeb.PedidoItemExclusaoRepository pedidoItemExclusaoRepository;
        private Repository.Aeb.PedidoItemTransferenciaRepository pedidoItemTransferenciaRepository;
        private Repository.Aeb.PedidoObservacaoRepository pedidoObservacaoRepository;
        private DashboardRepository dashboardRepository;
        private DashboardGraficoRepository dashboardGraficoRepository;
        private DashboardTabRepository dashboardTabRepository;
        private DashboardTabItemRepository dashboardTabItemRepository;
        private DashboardResultadoRepository dashboardResultadoRepository;
        private DashboardResultadoFiltroRepository dashboardResultadoFiltroRepository;
        private MenuBiRepository menuBiRepository;
        private Repository.Cervejaria.ControleBarrilRepository controleBarrilRepository;
        private BairroRepository bairroRepository;
        private BancoRepository bancoRepository;
        private CargoRepository cargoRepository;
        private CepRepository cepRepository;
        private DepartamentoRepository departamentoRepository;
        private EmpresaRepository empresaRepository;
        private EstabelecimentoRepository estabelecimentoRepository;
        private EstabelecimentoConfiguracaoRepository estabelecimentoConfiguracaoRepository;
        private EstabelecimentoContatoRepository estabelecimentoContatoRepository;
        private EstabelecimentoEmailRepository estabelecimentoEmailRepository;
        private EquipeRepository equipeRepository;
        private AgendaRepository agendaRepository;
        private AgendaComentarioRepository agendaComentarioRepository;
        private HoldingRepository holdingRepository;
        private MetaProjecaoRepository metaProjecaoRepository;
        private ModeloEmailRepository modeloEmailRepository;
        private MunicipioRepository municipioRepository;
        private PaisRepository paisRepository;
        private PessoaRepository pessoaRepository;
        private PessoaComissaoRepository pessoaComissaoRepository;
        private PessoaCreditoRepository pessoaCreditoRepository;
        private PessoaGrupoRepository pessoaGrupoRepository;
        private PessoaSituacaoRepository pessoaSituacaoRepository;
        private UFRepository ufRepository;
        private DispositivoRepository dispositivoRepository;
        private DownloadRepository downloadRepository;
        private EventoLogRepository eventoLogRepository;
        private FavoritoRepository favoritoRepository;
        private FiltroRepository filtroRepository;
        private ImpressoraRepository impressoraRepository;
        private IntegracaoRepository integracaoRepository;
        private IntegracaoPOSRepository integracaoPOSRepository;
        private MensageiroRepository mensageiroRepository;
        private MensageriaRepository mensageriaRepository;
        private NotificacaoRepository notificacaoRepository;
        private PainelControleRepository painelControleRepository;
        private Repository.Contratos.ContratoRepository contratoRepository;
        private Repository.Contratos.ContratoSituacaoRepository contratoSituacaoRepository;
        private Repository.Contratos.ContratoServicoRepository contratoServicoRepository;
        private Repository.Contratos.ContratoSocioRepository contratoSocioRepository;
        private Repository.Contratos.ContratoAnexoRepository contratoAnexoRepository;
        private Repository.Contratos.ContratoFinanceiroParcelaRepository contratoFinanceiroParcelaRepository;
        /// <summary>
        /// Typed with the full Financeiro name that the ContratoModelosRepository alias points to,
        /// although it sits among the Contratos fields; it backs ModeloContratoRepository.
        /// </summary>
        private Repository.Financeiro.ContratoModelosRepository contratoModelosRepository;
        private Repository.Contratos.ContratoGrupoRepository contratoGrupoRepository;
        private Repository.Contratos.ContratoRenovacaoRepository contratoRenovacaoRepository;
        private Repository.Contratos.ContratoRenovacaoItensRepository contratoRenovacaoItensRepository;
        private Repository.Contratos.ContratoProdutoRepository contratoProdutoRepository;
        private Repository.Crm.AtendimentoRepository atendimentoRepository;
        /// <summary>
        /// Comes from the Contratos namespace while its neighbour atendimentoRepository is a Crm
        /// type.
        /// </summary>
        private Repository.Contratos.AtendimentoSituacaoRepository atendimentoSituacaoRepository;
        private Repository.Crm.CheckListRepository checkListRepository;
        private Repository.Crm.FluxoTrabalhoRepository fluxoTrabalhoRepository;
        private Repository.Crm.FluxoTrabalhoProcessoRepository fluxoTrabalhoProcessoRepository;
        private Repository.Crm.FluxoTrabalhoUsuarioRepository fluxoTrabalhoUsuarioRepository;
        private Repository.Crm.ModeloDocumentoRepository modeloDocumentoRepository;
        private Repository.Crm.PerguntaRepository perguntaRepository;
        private Repository.Crm.PerguntaItemRepository perguntaItemRepository;
        private Repository.Crm.ProcessoRepository processoRepository;
        private Repository.Crm.ProcessoQuestionarioRepository processoQuestionarioRepository;
        private Repository.Crm.PrioridadeRepository prioridadeRepository;
        private Repository.Crm.NpsAvaliacaoRepository npsAvaliacaoRepository;
        private Repository.Crm.RotaRepository rotaRepository;
        private Repository.Crm.RotaItemRepository rotaItemRepository;
        private Repository.Crm.RotaMapeamentoRepository rotaMapeamentoRepository;
        private Repository.Crm.RotaMapeamentoItensRepository rotaMapeamentoItensRepository;
        private Repository.Crm.SegmentoRepository segmentoRepository;
        private Repository.Crm.SituacaoRepository situacaoRepository;
        private Repository.Crm.SubModeloDocumentoRepository subModeloDocumentoRepository;
        private Repository.Crm.TarefaRepository tarefaRepository;
        /// <summary>
        /// Spelled in lower case; only TarefaAlocadoresRepository reads or assigns it.
        /// </summary>
        private Repository.Crm.TarefaAlocadoresRepository tarefaalocadoresRepository;
        private Repository.Crm.TarefaAnexoRepository tarefaAnexoRepository;
        private Repository.Crm.TarefaComentarioRepository tarefaComentarioRepository;
        private Repository.Crm.TarefaDetalheRepository tarefaDetalheRepository;
        private Repository.Crm.TarefaHistoricoRepository tarefaHistoricoRepository;
        private AreaRepository areaRepository;
        private AreaExclusaoRepository areaExclusaoRepository;
        private HorarioFuncionamentoRepository horarioFuncionamentoRepository;
        private PublicacaoRepository publicacaoRepository;
        private TaxaEntregaRepository taxaEntregaRepository;
        private TaxaEntregaDiferenciadaRepository taxaEntregaDiferenciadaRepository;
        private TaxaEntregaDistanciaRepository taxaEntregaDistanciaRepository;
        private AcertoAjusteRepository acertoAjusteRepository;
        private AcertoAjusteMotivoRepository acertoAjusteMotivoRepository;
        private BalancoRepository balancoRepository;
        private CotacaoCompraRepository cotacaoCompraRepository;
        private EncerramentoRepository encerramentoRepository;
        private PedidoCompraRepository pedidoCompraRepository;        
        private SetorRepository setorRepository;
        private SolicitacaoCompraRepository solicitacaoCompraRepository;        
        private TransferenciaEstoqueRepository transferenciaEstoqueRepository;
        private TransferenciaEstoqueRepositoryItem transferenciaEstoqueRepositoryItem;
        private FechamentoRepository fechamentoRepository;
        private FechamentoItemRepository fechamentoItemRepository;
        /// <summary>
        /// Spelled in lower case; only ContagemRepository reads or assigns it.
        /// </summary>
        private ContagemRepository contagemrepository;
        private EventoRepository eventoRepository;
        private BoletoArquivoRemessaRepository boletoArquivoRemessaRepository;
        private BoletoRepository boletoRepository;
        private BoletoItemRepository boletoItemRepository;
        private Repository.Financeiro.CartaoCreditoRepository cartaoCreditoRepository;
        private Repository.Financeiro.CartaoCreditoFaturaRepository cartaoCreditoFaturaRepository;
        private CentroResultadoRepository centroResultadoRepository;
        private ComissaoRepository comissaoRepository;
        private Repository.Financeiro.ComissaoFechamentoRepository comissaoFechamentoRepository;
        private ConciliacaoFinanceiraRepository conciliacaoFinanceiraRepository;
        private Repository.Financeiro.CondicaoPagamentoRepository condicaoPagamentoRepository;
        private Repository.Financeiro.ConferenciaRepository conferenciaRepository;
        private Repository.Financeiro.ContaRepository contaRepository;
        private ContaComissaoRepository contaComissaoRepository;
        private ContaRateioRepository contaRateioRepository;
        private ContaPagamentoRepository contaPagamentoRepository;
        private ContaFinanceiraRepository contaFinanceiraRepository;
        private ContaFinanceiraAgenteCobradorRepository contaFinanceiraAgenteCobradorRepository;
        private DescontoEncargoRepository descontoEncargoRepository;
        private DREModeloRepository dreModeloRepository;
        private EstornoRepository estornoRepository;
        private FormaPagamentoRepository formaPagamentoRepository;
        private NegociacaoRepository negociacaoRepository;
        private PagamentoRepository pagamentoRepository;              
        private PagamentoOnlineRepository pagamentoOnlineRepository;
        private PeriodoEncerramentoRepository periodoEncerramentoRepository;
        private PlanoContaRepository planoContaRepository;
        private ReciboAvulsoRepository reciboAvulsoRepository;
        private TipoDocumentoRepository tipoDocumentoRepository;
        private TransferenciaContaRepository transferenciaContaRepository;
        private ConciliacaoBancariaRepository conciliacaoBancariaRepository;
        private ChequeRepository chequeRepository;
        private ChequeHistoricoRepository chequeHistoricoRepository;
        private Repository.Financeiro.RegraRateioRepository regraRateioRepository;
        private DFEInutilizarRepository dfeInutilizarRepository;
        private DocumentoRepository documentoRepository;
        private DocumentoCCERepository documentoCCERepository;
        private DocumentoItemRepository documentoItemRepository;
        private DocumentoItemTributoRepository documentoItemTributoRepository;
        private DocumentoLogRepository documentoLogRepository;
        private DocumentoLoteRepository documentoLoteRepository;
        private DocumentoAIRPSRepository documentoAIRPSRepository;
        private DocumentoMovimentoRepository documentoMovimentoRepository;
        private EquipamentoCFeRepository equipamentoCFeRepository;
        private EquipamentoPOSRepository equipamentoPOSRepository;
        private FormulaTributoRepository formulaTributoRepository;
        private GrupoTributacaoRepository grupoTributacaoRepository;
        private InformacaoAdicionalRepository informacaoAdicionalRepository;
        private InformacaoComplementarRepository informacaoComplementarRepository;
        private ManifestoRepository manifestoRepository;
        private ManifestoLogRepository manifestoLogRepository;
        private NaturezaOperacaoRepository naturezaOperacaoRepository;
        private OperacaoRepository operacaoRepository;
        private OperacaoInterestadualRepository operacaoInterestadualRepository;
        private OperacaoUsuarioRepository operacaoUsuarioRepository;
        private RegraTributacaoRepository regraTributacaoRepository;
        private SPEDFiscalRepository spedFiscalRepository;
        private TributoRepository tributoRepository;
        private Repository.Frota.VeiculoRepository veiculoRepository;
        private AssinaturaRepository assinaturaRepository;
        private BannerRepository bannerRepository;
        /// <summary>
        /// Typed through the BaseDadosRepository alias, which points to Repository.Movimentacao.
        /// </summary>
        private BaseDadosRepository baseDadosRepository;
        private InstrucoesRepository instrucoesRepository;
        private ConcorrenteRepository concorrenteRepository;
        private FonteRepository fonteRepository;
        private FluxoRepository fluxoRepository;
        private HelpRepository helpRepository;        
        private LeadRepository leadRepository;
        private LicencaRepository licencaRepository;        
        private LicencaHistoricoTempoRepository licencaHistoricoTempoRepository;
        private LicencaModuloRepository licencaModuloRepository;
        private LicencaPeriodoRepository licencaPeriodoRepository;
        private LicencaTipoRepository licencaTipoRepository;
        private LogEventoRepository logEventoRepository;
        private NoticiaRepository noticiaRepository;
        private RepresentanteRepository representanteRepository;
        private TarefasRepository tarefasRepository;
        private FaseVagaRepository faseVagaRepository;
        
        private ManufaturaAreaRepository manufaturaAreaRepository;
        private ManufaturaMotivoCancelamentoRepository manufaturaMotivoCancelamentoRepository;
        private ManufaturaPrioridadeRepository manufaturaPrioridadeRepository;
        private ModeloLoteOrdemProducaoRepository modeloLoteOrdemProducaoRepository;
        private ModeloOrdemProducaoRepository modeloOrdemProducaoRepository;
        private OrdemProducaoRepository ordemProducaoRepository;
        private RecursoProducaoRepository recursoProducaoRepository;
        private AcompanhamentoProducaoRepository acompanhamentoProducaoRepository;
        private BairroEstabelecimentoRepository bairroEstabelecimentoRepository;
        private CaixaRepository caixaRepository;
        private CallCenterFormaPagamentoRepository callCenterFormaPagamentoRepository;
        private CategoriaRepository categoriaRepository;
        private ColetagemRepository coletagemRepository;
        private CorRepository corRepository;
        private CupomRepository cupomRepository;
        private EstoqueRepository estoqueRepository;
        private FabricanteRepository fabricanteRepository;
        private FrenteCaixaRepository frenteCaixaRepository;
        private GradeRepository gradeRepository;
        private ItemRepository itemRepository;
        private ItemComposicaoRepository itemComposicaoRepository;
        private ItemEstoqueRepository itemEstoqueRepository;
        private ItemGTINRepository itemGTINRepository;
        private MarcaRepository marcaRepository;
        private MarketPlaceRepository marketPlaceRepository;
        private MarketPlaceFormaPagamentoRepository marketPlaceFormaPagamentoRepository;
        private MarketPlacePedidoRepository marketPlacePedidoRepository;
        private MedidaRepository medidaRepository;
        private MenuMovimentacaoRepository menuMovimentacaoRepository;
        private MenuEstabelecimentoRepository menuEstabelecimentoRepository;
        private MetaRepository metaRepository;
        private MovimentoRepository movimentoRepository;
        private MovimentoItemRepository movimentoItemRepository;
        private MovimentoFormaPagamentoRepository movimentoFormaPagamentoRepository;
        private MovimentoFormaPagamentoTEFRepository movimentoFormaPagamentoTEFRepository;
        private MovimentoMotivoRepository movimentoMotivoRepository;
        private OrcamentoRepository orcamentoRepository;
        private OrdemServicoPrioridadeRepository ordemServicoPrioridadeRepository;
        private OrdemServicoStatusRepository ordemServicoStatusRepository;
        private PromocaoRepository promocaoRepository;
        private PrecoRepository precoRepository;
        private ReceitaRepository receitaRepository;
        private RegiaoAtendimentoRepository regiaoAtendimentoRepository;
        private RegraDescontoRepository regraDescontoRepository;
        private RegraPromocaoRepository regraPromocaoRepository;
        private RomaneioRepository romaneioRepository;
        private SecaoRepository secaoRepository;
        private SubCategoriaRepository subCategoriaRepository;
        private TamanhoRepository tamanhoRepository;
        private ItemPrecoRepository itemPrecoRepository;
        private TaraRepository taraRepository;
        private TrocaDevolucaoRepository trocaDevolucaoRepository;
        private TrocaDevolucaoMotivoRepository trocaDevolucaoMotivoRepository;
        private AtualizaPrecoRepository atualizaPrecoRepository;
        private AtualizaPrecoItemRepository atualizaPrecoItemRepository;
        private ItemPrecoHistoricoRepository itemPrecoHistoricoRepository;
        private CaixaHistoricoRepository caixaHistoricoRepository;
        private DesativarBemRepository desativarBemRepository;
        private ReativarBemRepository reativarBemRepository;
        private PatrimonioAmbienteRepository patrimonioAmbienteRepository;
        private TransferenciaBemRepository transferenciaBemRepository;
        /// <summary>
        /// Typed through the PdvInstalacaoRepository alias; backs the InstalacaoRepository
        /// property.
        /// </summary>
        private PdvInstalacaoRepository instalacaoRepository;
        private MalaDiretaRepository malaDiretaRepository;
        private MensagemFilaRepository mensagemFilaRepository;
        private ParametroRepository parametroRepository;
        private SincronizadorLogRepository sincronizadorLogRepository;
        private FeriadoRepository feriadoRepository;
        private HorarioRepository horarioRepository;
        private JornadaTrabalhoRepository jornadaTrabalhoRepository;
        private OrganogramaRepository organogramaRepository;
        private AuditoriaRepository auditoriaRepository;
        private AutorizacaoRepository autorizacaoRepository;
        private AutorizavelRepository autorizavelRepository;
        private LogRepository logRepository;
        private ModuloRepository moduloRepository;
        private CestRepository cestRepository;
        private CFOPRepository cFOPRepository;
        private CodigoEnquadramentoRepository codigoEnquadramentoRepository;
        private GeneroFiscalRepository generoFiscalRepository;
        private InventarioRepository inventarioRepository;        
        private NBSRepository nbsRepository;
        private NCMRepository ncmRepository;
        private SituacaoTributariaRepository situacaoTributariaRepository;
        private IBPTRepository ibptRepository;
        private IBPTImpostosRepository ibptimpostosRepository;
        


        /// <summary>
        /// Typed through the GerenciadorCargaTrabalhoRepository alias; backs
        /// CargaTrabalhoRepository.
        /// </summary>
        private GerenciadorCargaTrabalhoRepository cargaTrabalhoRepository;

        private Repository.Gerenciador.EstabelecimentoConciliacaoRepository estabelecimentoConciliacaoRepository;

        private Repository.Gerenciador.EmpresaGerenciadorRepository empresaGerenciadorRepository;

        private Repository.Gerenciador.DispositivoGerenciadorRepository dispositivoGerenciadorRepository;

        private Repository.Gerenciador.GerenciadorConfiguracaoRepository gerenciadorConfiguracaoRepository;

        private Repository.Gerenciador.MenuRepository menuRepository;

        private Repository.Gerenciador.DocumentoFiscalFilaRepository documentoFiscalFilaRepository;

        private Repository.Empresa.EmpresaConfiguracaoRepository empresaConfiguracaoRepository;
        
        private Repository.Conciliador.IfoodRepository ifoodRepository;

        /// <summary>
        /// Returns a GenericRepository&lt;T&gt; for any reference type T, building it by reflection
        /// on the first request for that T and returning the cached object afterward; it is
        /// separate from the typed properties, so a typed repository and Generic&lt;T&gt; for the
        /// same entity are two objects that share only the context.
        /// </summary>
        public GenericRepository<T> Generic<T>() where T : class
        {
            // The dictionary is created on the first Generic<T> call, so instances that never call
            // Generic<T> do not allocate it.
            if (repositories == null)
            {
                repositories = new Dictionary<string, object>();
            }
            // The key is Type.FullName, which includes the namespace, so entity types sharing a
            // short name in different namespaces get separate entries.
            var type = typeof(T).FullName;
            // Cache miss path. Example: the first Generic<X>() call for some entity class X adds
            // an entry under X's full name; a later Generic<X>() finds it and returns the same
            // object, while Generic<Y>() for another class adds a second entry.
            if (!repositories.ContainsKey(type))
            {
                // MakeGenericType closes the open GenericRepository<> over T, and
                // Activator.CreateInstance then looks for a public constructor taking the context;
                // if none exists it throws MissingMethodException and nothing is added to the
                // cache.
                var repositoryType = typeof(GenericRepository<>);
                var repositoryInstance =
                    Activator.CreateInstance(repositoryType
                        .MakeGenericType(typeof(T)), _context);
                // Stored with the context current at this first call; a later InstanceContext does
                // not rebuild the cached entry.
                repositories.Add(type, repositoryInstance);
            }
            // The cast relies on each entry having been created from the same T whose full name is
            // its key.
            return (GenericRepository<T>)repositories[type];
        }

        /// <summary>
        /// Entry point for using blocks; passes true so the context is disposed, then
        /// SuppressFinalize tells the runtime it need not run a finalizer for this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Save()
        {
            // Writes the changes tracked by the shared context in one call, whichever repository
            // staged them; nothing here catches or retries, so an exception from SaveChanges
            // reaches the caller.
            _context.SaveChanges();
        }
        public void Save(object usuario)
        {
            // Passes the given object to the context's one-argument SaveChanges overload; nothing
            // here checks it for null.
            _context.SaveChanges(usuario);
        }
        public void SaveBasic()
        {
            // Calls the context's SaveChangesBasic instead of SaveChanges; like the other save
            // methods it covers all repositories sharing the context.
            _context.SaveChangesBasic();
        }

        /// <summary>
        /// Virtual so a subclass can extend cleanup. The context is disposed only on the first call
        /// and only when disposing is true; _disposed is then set regardless, so a call with false
        /// marks the object disposed without releasing the context, and any later call does
        /// nothing. Cached repositories are not cleared.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
                if (disposing)
                    _context.Dispose();
            this._disposed = true;
        }
    }
}
