/*
 * Pulls device configurations from the remote sync API and upserts them into the local database,
 * one device at a time, matching records by GUID. Sincroniza copies each device's scalar settings
 * onto a tracked Dispositivo and turns every GUID string reference into a local ID. It does this
 * through the owning entity's service BuscaOuCriacaoPorGuid, which may fetch and import that
 * entity first. It then reconciles five child collections against the incoming lists.
 * BuscaOuCriacaoPorGuid looks a single device up locally and, when it is absent, imports it
 * through Sincroniza. AtualizaAplicativo only flags already-present devices for an application
 * update. Every service here, including the ones created inside the loops, shares the same
 * _context, so entities imported along the way land in the same unit of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Resource;
using Models.Configuracao;
using Models.dbo;
using Newtonsoft.Json;
using RestSharp;
using ServiceImport.Financeiro;
using ServiceImport.Movimentacao;
using ViewModels.Configuracao;
namespace ServiceImport.Configuracao
{
    /// <summary>
    /// Service for Dispositivo records; the shared context, server path, guid and token it works
    /// with are held by BaseServico and reused when this class builds the other import services.
    /// </summary>
    public class DispositivoServico : BaseServico
    {
        /// <summary>
        /// Passes the context and the connection values straight to BaseServico; nothing else is
        /// set up here.
        /// </summary>
        public DispositivoServico(Models.EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Behaves the same as the other constructor: the context reference is only read and
        /// forwarded to the base, so the caller's variable is never reassigned.
        /// </summary>
        public DispositivoServico(ref Models.EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Upserts every device in retornoObjetos under the given empresa, saving after each one.
        /// An empty list switches to a full download from the server. A null list makes Any()
        /// throw, and the catch below reports that like any other failure.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<Dispositivo> retornoObjetos)
        {
            // Everything runs inside one try so that any failure, including ones raised by nested
            // services or by Guid.Parse, reaches the caller as a single exception prefixed with
            // "Dispositivo: ".
            try
            {
                // An empty list means "fetch every device from the server".
                if (!retornoObjetos.Any())
                {
                    // ObterDados belongs to BaseServico; its result carries a Success flag and a
                    // Message that holds either the JSON payload or the error text.
                    var result = ObterDados("/api/SincronizaDispositivo/GetTodos?guid=");
                    if (result.Success)
                    {
                        // The incoming list is replaced by the downloaded one, so from here on the
                        // loop treats both cases alike.
                        retornoObjetos = JsonConvert.DeserializeObject<List<Dispositivo>>(result.Message);
                    }
                    else
                    {
                        // A failed download stops the whole sync before any device is touched; the
                        // server's message becomes the exception text.
                        throw new Exception(result.Message);
                    }
                }

                // Each device is saved on its own at the end of its iteration, so if a later
                // device throws, the ones already processed stay committed.
                foreach (Dispositivo item in retornoObjetos)
                {
                    bool isNew = false;
                    // The GUID is the identity shared with the server; the local numeric ID is
                    // never taken from the payload.
                    Dispositivo objetoExiste = _context.Dispositivo.FirstOrDefault(x => x.GUID == item.GUID);
                    if (objetoExiste == null)
                    {
                        // A new entity keeps ID 0 until Save runs, which matters for the
                        // self-reference checks further down.
                        objetoExiste = new Dispositivo();
                        isNew = true;
                        objetoExiste.Inclusao = DateTime.Now;
                    }
                    else
                    {
                        // Existing records only get Edicao updated; Inclusao keeps its original
                        // value.
                        objetoExiste.Edicao = DateTime.Now;
                    }
                    objetoExiste.GUID = item.GUID;
                    // The owning company always comes from the empresa argument, not from the
                    // payload, so a device is moved under whichever company the sync runs for.
                    objetoExiste.EmpresaID = empresa.ID;

                    // Scalar settings are copied one by one with no null checks, so a null or
                    // default value in the payload overwrites whatever the local record held.
                    objetoExiste.Nome = item.Nome;
                    objetoExiste.Apelido = item.Apelido;
                    objetoExiste.Ativo = item.Ativo;
                    objetoExiste.APIEndereco = item.APIEndereco;
                    objetoExiste.APIHospedar = item.APIHospedar;
                    objetoExiste.APIVersao = item.APIVersao;
                    objetoExiste.Balanca = item.Balanca;
                    objetoExiste.BalancaLerPeso = item.BalancaLerPeso;
                    objetoExiste.BalancaBitsDados = item.BalancaBitsDados;
                    objetoExiste.BalancaBitsParada = item.BalancaBitsParada;
                    objetoExiste.BalancaBitsPorSegundo = item.BalancaBitsPorSegundo;
                    objetoExiste.BalancaModelo = item.BalancaModelo;
                    objetoExiste.BalancaParidade = item.BalancaParidade;
                    objetoExiste.BalancaPortaSerial = item.BalancaPortaSerial;
                    objetoExiste.ComputadorNome = item.ComputadorNome;
                    objetoExiste.ExportarParaNuvem = item.ExportarParaNuvem;
                    objetoExiste.ExportarParaNuvemConfirmar = item.ExportarParaNuvemConfirmar;
                    objetoExiste.ImpressaoTipo = item.ImpressaoTipo;
                    objetoExiste.ImpressoraLX300Caminho = item.ImpressoraLX300Caminho;
                    objetoExiste.ImprimirAposCriarUmaVendaAberta = item.ImprimirAposCriarUmaVendaAberta;
                    objetoExiste.Integrador = item.Integrador;
                    objetoExiste.IntegradorCaminho = item.IntegradorCaminho;
                    objetoExiste.Local = item.Local;
                    objetoExiste.PerguntarSeQuerImprimir = item.PerguntarSeQuerImprimir;
                    objetoExiste.PreVenda = item.PreVenda;
                    objetoExiste.ProducaoSimples = item.ProducaoSimples;
                    objetoExiste.SincronizacaoAutomatica = item.SincronizacaoAutomatica;
                    objetoExiste.Sincronizador = item.Sincronizador;
                    objetoExiste.SincronizadorNome = item.SincronizadorNome;
                    objetoExiste.SincronizadorCaminho = item.SincronizadorCaminho;
                    objetoExiste.Status = item.Status;
                    objetoExiste.Tipo = item.Tipo;
                    objetoExiste.VerificaServicoSQLServer = item.VerificaServicoSQLServer;
                    objetoExiste.VerificaServicoSQLServerNome = item.VerificaServicoSQLServerNome;
                    objetoExiste.VisualizarAntesDeImprimir = item.VisualizarAntesDeImprimir;
                    objetoExiste.Identificacao = item.Identificacao;
                    objetoExiste.VersaoAtual = item.VersaoAtual;
                    objetoExiste.API = item.API;
                    objetoExiste.APINome = item.APINome;
                    objetoExiste.APICaminho = item.APICaminho;

                    objetoExiste.VendaMostrarCampoObservacao = item.VendaMostrarCampoObservacao;
                    objetoExiste.ConferenciaAposIntegrar = item.ConferenciaAposIntegrar;
                    objetoExiste.Modelo = item.Modelo;

                    objetoExiste.ProdutoID = item.ProdutoID;
                    objetoExiste.Tara = item.Tara;

                    objetoExiste.TouchExibirFoto = item.TouchExibirFoto;
                    objetoExiste.TouchExibirAte = item.TouchExibirAte;
                    objetoExiste.TouchExibirAteQtde = item.TouchExibirAteQtde;
                    objetoExiste.TouchTamanho = item.TouchTamanho;
                    objetoExiste.TouchAltura = item.TouchAltura;
                    objetoExiste.TouchFonte = item.TouchFonte;
                    objetoExiste.Banner = item.Banner;

                    objetoExiste.Senha = item.Senha;
                    objetoExiste.AceitaCartao = item.AceitaCartao;
                    objetoExiste.AceitaDinheiro = item.AceitaDinheiro;
                    objetoExiste.AceitaPix = item.AceitaPix;
                    objetoExiste.Tema = item.Tema;

                    objetoExiste.OpcaoVouLevar = item.OpcaoVouLevar;
                    objetoExiste.ComandaMesaSegundoAtualizar = item.ComandaMesaSegundoAtualizar;
                    objetoExiste.EncomendaSegundoAtualizar = item.EncomendaSegundoAtualizar;

                    objetoExiste.AcompanharLogMarketPlace = item.AcompanharLogMarketPlace;

                    objetoExiste.BloquearFechamentoCaixaComanda = item.BloquearFechamentoCaixaComanda;
                    objetoExiste.BloquearFechamentoCaixaContingencia = item.BloquearFechamentoCaixaContingencia;
                    objetoExiste.BloquearFechamentoCaixaEncomenda = item.BloquearFechamentoCaixaEncomenda;
                    objetoExiste.BloquearFechamentoCaixaMesa = item.BloquearFechamentoCaixaMesa;
                    objetoExiste.BloquearFechamentoCaixaVenda = item.BloquearFechamentoCaixaVenda;

                    objetoExiste.SelecionarImpressora = item.SelecionarImpressora;
                    objetoExiste.ImpressaoDFeLocal = item.ImpressaoDFeLocal;

                    objetoExiste.Display = item.Display;
                    objetoExiste.DisplayEndereco = item.DisplayEndereco;

                    objetoExiste.EscolherFormaEnvio = item.EscolherFormaEnvio;
                    objetoExiste.PesquisaProdutoDescricao = item.PesquisaProdutoDescricao;

                    objetoExiste.OrientacaoTela = item.OrientacaoTela;
                    objetoExiste.VisualizarCategorias = item.VisualizarCategorias;

                    objetoExiste.Equipamento = item.Equipamento;
                    objetoExiste.EmitirCupomNaSaidaDoEntregador = item.EmitirCupomNaSaidaDoEntregador;
                    objetoExiste.NaoMostrarEstoque  = item.NaoMostrarEstoque;
                    objetoExiste.ImprimirProducaoLocal  = item.ImprimirProducaoLocal;

                    // The payload allows null here, but the local column is set to false in that
                    // case so it always holds a definite value.
                    objetoExiste.UtilizarParaRecebimentoOnline = item.UtilizarParaRecebimentoOnline ?? false;

                    // Each reference block below follows one pattern: an empty string clears the
                    // local ID, a GUID is resolved through the owning service, and a null result
                    // leaves the current ID as it was (still unset on a new record). Blocks that
                    // throw instead of clearing, and the price blocks that clear on a null result,
                    // are called out where they occur.
                    if (!string.IsNullOrEmpty(item.DispositivoDFeGuid))
                    {
                        // Guid.Parse throws a FormatException on text that is not a GUID; the
                        // catch at the end wraps it, and this device is not saved.
                        Guid DispositivoDFeGuid = Guid.Parse(item.DispositivoDFeGuid);


                        // A device may name itself as its DFe device. When it does and the record
                        // is new, there is no ID yet, so the field is left unset on this pass;
                        // once the record exists, a later sync resolves it to its own ID. Any
                        // other GUID goes through BuscaOuCriacaoPorGuid, which may call Sincroniza
                        // recursively on the same context.
                        var dispositivoDFeExiste = DispositivoDFeGuid == item.GUID ? (isNew ? null : objetoExiste) : BuscaOuCriacaoPorGuid(empresa, DispositivoDFeGuid);

                        if (dispositivoDFeExiste != null)
                            objetoExiste.DispositivoDFeID = dispositivoDFeExiste.ID;
                    }
                    else
                    {
                        // An empty reference in the payload actively clears the link rather than
                        // leaving the old one in place.
                        objetoExiste.DispositivoDFeID = null;
                    }

                    if (!string.IsNullOrEmpty(item.EquipamentoCFeGuid))
                    {
                        Guid EquipamentoCFeGuid = Guid.Parse(item.EquipamentoCFeGuid);

                        // A fresh service is built for every device, but it shares _context, so
                        // whatever it imports is tracked in the same context this loop saves.
                        ServiceImport.Fiscal.EquipamentoCFeServico serviceEquipamentoCFe = new Fiscal.EquipamentoCFeServico(_context, _caminhoServidor, _guid, _token);

                        var equipamentoCFeExiste = serviceEquipamentoCFe.BuscaOuCriacaoPorGuid(empresa, EquipamentoCFeGuid);

                        if (equipamentoCFeExiste != null)
                            objetoExiste.EquipamentoCFeID = equipamentoCFeExiste.ID;
                    }
                    else
                    {
                        objetoExiste.EquipamentoCFeID = null;
                    }

                    // The establishment is mandatory: unlike the optional references above it, an
                    // empty GUID aborts the device with an exception instead of clearing the link.
                    if (!string.IsNullOrEmpty(item.EstabelecimentoGuid))
                    {
                        Guid EstabelecimentoGuid = Guid.Parse(item.EstabelecimentoGuid);

                        EmpresaServico serviceEmpresa = new EmpresaServico(_context, _caminhoServidor, _guid, _token);

                        var estabelecimentoExiste = serviceEmpresa.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, EstabelecimentoGuid);

                        if (estabelecimentoExiste != null)
                            objetoExiste.EstabelecimentoID = estabelecimentoExiste.ID;
                    }
                    else
                    {
                        throw new Exception("Estabelecimento não encontrado");
                    }

                    if (!string.IsNullOrEmpty(item.FrenteCaixaGuid))
                    {
                        Guid FrenteCaixaGuid = Guid.Parse(item.FrenteCaixaGuid);

                        var serviceFrenteCaixa = new Movimentacao.FrenteCaixaServico(_context, _caminhoServidor, _guid, _token);

                        var frenteCaixaExiste = serviceFrenteCaixa.BuscaOuCriacaoPorGuid(empresa, FrenteCaixaGuid);

                        if (frenteCaixaExiste != null)
                            objetoExiste.FrenteCaixaID = frenteCaixaExiste.ID;
                    }
                    else
                    {
                        objetoExiste.FrenteCaixaID = null;
                    }

                    if (!string.IsNullOrEmpty(item.ImpressoraGuid))
                    {
                        // The main printer and the simple-production printer below are resolved
                        // the same way, each through its own ImpressoraServico instance.
                        Guid ImpressoraGuid = Guid.Parse(item.ImpressoraGuid);

                        var serviceImpressora = new ImpressoraServico(_context, _caminhoServidor, _guid, _token);

                        var impressoraExiste = serviceImpressora.BuscaOuCriacaoPorGuid(empresa, ImpressoraGuid);

                        if (impressoraExiste != null)
                            objetoExiste.ImpressoraID = impressoraExiste.ID;
                    }
                    else
                    {
                        objetoExiste.ImpressoraID = null;
                    }

                    if (!string.IsNullOrEmpty(item.ProducaoSimplesImpressoraGuid))
                    {
                        Guid ProducaoSimplesImpressoraGuid = Guid.Parse(item.ProducaoSimplesImpressoraGuid);

                        var servicProducaoSimplesImpressora = new ImpressoraServico(_context, _caminhoServidor, _guid, _token);

                        var ProducaoSimplesImpressoraExiste = servicProducaoSimplesImpressora.BuscaOuCriacaoPorGuid(empresa, ProducaoSimplesImpressoraGuid);

                        if (ProducaoSimplesImpressoraExiste != null)
                            objetoExiste.ProducaoSimplesImpressoraID = ProducaoSimplesImpressoraExiste.ID;
                    }
                    else
                    {
                        objetoExiste.ProducaoSimplesImpressoraID = null;
                    }

                    if (!string.IsNullOrEmpty(item.ContaFinanceiraGuid))
                    {
                        Guid ContaFinanceiraGuid = Guid.Parse(item.ContaFinanceiraGuid);

                        // The financial account resolved here is stored in
                        // ContaFinanceiroDestinoID.
                        var serviceCF = new ContaFinanceiraServico(_context, _caminhoServidor, _guid, _token);

                        var contaFinanceiraExiste = serviceCF.BuscaOuCriacaoPorGuid(empresa, ContaFinanceiraGuid);

                        if (contaFinanceiraExiste != null)
                            objetoExiste.ContaFinanceiroDestinoID = contaFinanceiraExiste.ID;
                    }
                    else
                    {
                        objetoExiste.ContaFinanceiroDestinoID = null;
                    }

                    if (!string.IsNullOrEmpty(item.SetorGUID))
                    {
                        Guid setor = Guid.Parse(item.SetorGUID);

                        // SetorServico resolves the sector; its result is held in a variable named
                        // impressoraExiste but is used only for SetorID.
                        var service = new Estoque.SetorServico(_context, _caminhoServidor, _guid, _token);

                        var impressoraExiste = service.BuscaOuCriacaoPorGuid(empresa, setor);

                        if (impressoraExiste != null)
                        {
                            objetoExiste.SetorID = impressoraExiste.ID;
                        }
                    }
                    else
                    {
                        objetoExiste.SetorID = null;
                    }


                    
                    // The three automatic-sale flags are plain copies; the device that performs
                    // the automatic finalisation is resolved right after.
                    objetoExiste.FinalizarVendaAutomatico = item.FinalizarVendaAutomatico;
                    objetoExiste.FinalizarVendaAutomaticoAbrirCaixa= item.FinalizarVendaAutomaticoAbrirCaixa;
                    objetoExiste.FinalizarVendaAutomaticoFecharCaixa= item.FinalizarVendaAutomaticoFecharCaixa;
                    if (!string.IsNullOrEmpty(item.FinalizarVendaAutomaticoDispositivoGuid))
                    {
                        Guid FinalizarVendaAutomaticoDispositivoGuid = Guid.Parse(item.FinalizarVendaAutomaticoDispositivoGuid);


                        // Same self-reference rule as the DFe device: a device pointing at itself
                        // gets its own ID only once it already exists locally, otherwise the
                        // lookup may import another device recursively.
                        var dispositivoExiste = FinalizarVendaAutomaticoDispositivoGuid == item.GUID ? (isNew ? null : objetoExiste) : BuscaOuCriacaoPorGuid(empresa, FinalizarVendaAutomaticoDispositivoGuid);

                        if (dispositivoExiste != null)
                            objetoExiste.FinalizarVendaAutomaticoDispositivoID = dispositivoExiste.ID;
                    }
                    else
                    {
                        objetoExiste.FinalizarVendaAutomaticoDispositivoID = null;
                    }

                    if (!string.IsNullOrEmpty(item.ComandaPrecoGUID))
                    {
                        Guid ComandaPrecoGUID = Guid.Parse(item.ComandaPrecoGUID);

                        var service = new Movimentacao.PrecoServico(_context, _caminhoServidor, _guid, _token);

                        var impressoraExiste = service.BuscaOuCriacaoPorGuid(empresa, ComandaPrecoGUID);

                        // Unlike most references, a price table that cannot be found clears
                        // ComandaPrecoID instead of keeping the old value; the Encomenda and Mesa
                        // price blocks below do the same.
                        if (impressoraExiste != null)
                            objetoExiste.ComandaPrecoID = impressoraExiste.ID;
                        else
                            objetoExiste.ComandaPrecoID = null;
                    }
                    else
                    {
                        objetoExiste.ComandaPrecoID = null;
                    }

                    if (!string.IsNullOrEmpty(item.EncomendaPrecoGUID))
                    {
                        Guid EncomendaPrecoGUID = Guid.Parse(item.EncomendaPrecoGUID);

                        var service = new Movimentacao.PrecoServico(_context, _caminhoServidor, _guid, _token);

                        var impressoraExiste = service.BuscaOuCriacaoPorGuid(empresa, EncomendaPrecoGUID);

                        if (impressoraExiste != null)
                            objetoExiste.EncomendaPrecoID = impressoraExiste.ID;
                        else
                            objetoExiste.EncomendaPrecoID = null;
                    }
                    else
                    {
                        objetoExiste.EncomendaPrecoID = null;
                    }

                    if (!string.IsNullOrEmpty(item.MesaPrecoGUID))
                    {
                        Guid MesaPrecoGUID = Guid.Parse(item.MesaPrecoGUID);

                        var service = new Movimentacao.PrecoServico(_context, _caminhoServidor, _guid, _token);

                        var impressoraExiste = service.BuscaOuCriacaoPorGuid(empresa, MesaPrecoGUID);

                        if (impressoraExiste != null)
                            objetoExiste.MesaPrecoID = impressoraExiste.ID;
                        else
                            objetoExiste.MesaPrecoID = null;
                    }
                    else
                    {
                        objetoExiste.MesaPrecoID = null;
                    }
                    #region Categorias
                    //caso existir regso a mais ele deletar itens que não tem no integrador
                    for (int i = objetoExiste.DispositivoCategoria.Count - 1; i >= 0; i--)
                    {
                        // Reconciles the category children first. Iterating from the end keeps the
                        // indices still to be visited valid if removal also drops the entry from
                        // the navigation collection. A child is removed when no incoming category
                        // shares its GUID; an empty incoming list removes them all.
                        if (item.DispositivoCategoria.All(x => x.GUID != objetoExiste.DispositivoCategoria.ElementAt(i).GUID))
                        {
                            // Removal goes through the context's set, so the row is deleted on
                            // Save rather than just detached from the device.
                            _context.DispositivoCategoria.Remove(objetoExiste.DispositivoCategoria.ElementAt(i));
                        }
                    }

                    foreach (var dispositivoCategoria in item.DispositivoCategoria)
                    {
                        // Existing children are matched by GUID within this device only, so the
                        // same GUID under another device is not reused.
                        var DispositivoCategoria = objetoExiste.DispositivoCategoria.FirstOrDefault(x => x.GUID == dispositivoCategoria.GUID);
                        if (DispositivoCategoria == null)
                        {
                            DispositivoCategoria = new DispositivoCategoria();
                            // New children get both timestamps; matched children are updated in
                            // place without touching Edicao.
                            DispositivoCategoria.Edicao = DateTime.Now;
                            DispositivoCategoria.Inclusao = DateTime.Now;
                        }

                        DispositivoCategoria.GUID = dispositivoCategoria.GUID;

                        // Each incoming category row must name a category; an empty CategoriaGuid
                        // aborts this device with an exception.
                        if (!string.IsNullOrEmpty(dispositivoCategoria.CategoriaGuid))
                        {
                            Guid categoriaGuid = Guid.Parse(dispositivoCategoria.CategoriaGuid);

                            ServiceImport.Movimentacao.CategoriaServico serviceConta = new ServiceImport.Movimentacao.CategoriaServico(_context, _caminhoServidor, _guid, _token);

                            var categoriaExiste = serviceConta.BuscaOuCriacaoPorGuid(empresa, categoriaGuid);

                            if (categoriaExiste != null)
                                DispositivoCategoria.CategoriaID = categoriaExiste.ID;
                        }
                        else
                        {
                            throw new Exception("Categoria não encontrado");
                        }
                        // ID 0 marks a child not yet persisted, so only newly created children are
                        // attached; matched children are already in the collection.
                        if (DispositivoCategoria.ID == 0)
                        {
                            objetoExiste.DispositivoCategoria.Add(DispositivoCategoria);
                        }
                    }
                    #endregion


                    #region Formas de Pagamento
                    //caso existir regso a mais ele deletar itens que não tem no integrador
                    for (int i = objetoExiste.DispositivoFormaPagamento.Count - 1; i >= 0; i--)
                    {
                        // Payment methods are reconciled the same way: delete local children
                        // missing from the payload, then upsert by GUID.
                        if (item.DispositivoFormaPagamento.All(x => x.GUID != objetoExiste.DispositivoFormaPagamento.ElementAt(i).GUID))
                        {
                            _context.DispositivoFormaPagamento.Remove(objetoExiste.DispositivoFormaPagamento.ElementAt(i));
                        }
                    }

                    foreach (var dispositivoFormaPagamento in item.DispositivoFormaPagamento)
                    {
                        var DispositivoFormaPagamento = objetoExiste.DispositivoFormaPagamento.FirstOrDefault(x => x.GUID == dispositivoFormaPagamento.GUID);
                        if (DispositivoFormaPagamento == null)
                        {
                            DispositivoFormaPagamento = new DispositivoFormaPagamento();
                            DispositivoFormaPagamento.Edicao = DateTime.Now;
                            DispositivoFormaPagamento.Inclusao = DateTime.Now;
                        }

                        DispositivoFormaPagamento.GUID = dispositivoFormaPagamento.GUID;

                        // A payment-method row without a FormaPagamentoGuid is rejected with an
                        // exception rather than skipped.
                        if (!string.IsNullOrEmpty(dispositivoFormaPagamento.FormaPagamentoGuid))
                        {
                            Guid formaPagamentoGuid = Guid.Parse(dispositivoFormaPagamento.FormaPagamentoGuid);

                            ServiceImport.Financeiro.FormaPagamentoServico serviceFormaPagamento = new ServiceImport.Financeiro.FormaPagamentoServico(_context, _caminhoServidor, _guid, _token);

                            var formaPagamentoExiste = serviceFormaPagamento.BuscaOuCriacaoPorGuid(empresa, formaPagamentoGuid);

                            if (formaPagamentoExiste != null)
                                DispositivoFormaPagamento.FormaPagamentoID = formaPagamentoExiste.ID;
                        }
                        else
                        {
                            throw new Exception("Forma Pagamento não encontrado");
                        }
                        // Only children still at ID 0 are added, which avoids adding an already
                        // tracked child a second time.
                        if (DispositivoFormaPagamento.ID == 0)
                        {
                            objetoExiste.DispositivoFormaPagamento.Add(DispositivoFormaPagamento);
                        }
                    }
                    #endregion


                    #region MarketPlace
                    //caso existir regso a mais ele deletar itens que não tem no integrador
                    for (int i = objetoExiste.DispositivoMarketPlace.Count - 1; i >= 0; i--)
                    {
                        // Marketplace children follow the same delete-then-upsert reconciliation
                        // keyed on GUID.
                        if (item.DispositivoMarketPlace.All(x => x.GUID != objetoExiste.DispositivoMarketPlace.ElementAt(i).GUID))
                        {
                            _context.DispositivoMarketPlace.Remove(objetoExiste.DispositivoMarketPlace.ElementAt(i));
                        }
                    }

                    foreach (var dispositivoMarketPlace in item.DispositivoMarketPlace)
                    {
                        var DispositivoMarketPlace = objetoExiste.DispositivoMarketPlace.FirstOrDefault(x => x.GUID == dispositivoMarketPlace.GUID);
                        if (DispositivoMarketPlace == null)
                        {
                            DispositivoMarketPlace = new DispositivoMarketPlace();
                            DispositivoMarketPlace.Edicao = DateTime.Now;
                            DispositivoMarketPlace.Inclusao = DateTime.Now;
                        }

                        DispositivoMarketPlace.GUID = dispositivoMarketPlace.GUID;

                        // The marketplace reference is required; an empty MarketPlaceGuid throws
                        // for this device.
                        if (!string.IsNullOrEmpty(dispositivoMarketPlace.MarketPlaceGuid))
                        {
                            Guid marketPlaceGuid = Guid.Parse(dispositivoMarketPlace.MarketPlaceGuid);

                            ServiceImport.Movimentacao.MarketPlaceServico serviceMarketPlace = new ServiceImport.Movimentacao.MarketPlaceServico(_context, _caminhoServidor, _guid, _token);

                            var marketPlaceExiste = serviceMarketPlace.BuscaOuCriacaoPorGuid(empresa, marketPlaceGuid);

                            if (marketPlaceExiste != null)
                                DispositivoMarketPlace.MarketPlaceID = marketPlaceExiste.ID;
                        }
                        else
                        {
                            throw new Exception("MarketPlace não encontrado");
                        }

                        if (DispositivoMarketPlace.ID == 0)
                        {
                            objetoExiste.DispositivoMarketPlace.Add(DispositivoMarketPlace);
                        }
                    }
                    #endregion

                    #region Produtos
                    // Product children are reconciled by GUID just like the collections above.
                    for (int i = objetoExiste.DispositivoProduto.Count - 1; i >= 0; i--)
                    {
                        if (item.DispositivoProduto.All(x => x.GUID != objetoExiste.DispositivoProduto.ElementAt(i).GUID))
                        {
                            _context.DispositivoProduto.Remove(objetoExiste.DispositivoProduto.ElementAt(i));
                        }
                    }

                    foreach (var dispositivoItem in item.DispositivoProduto)
                    {
                        var _DispositivoProduto = objetoExiste.DispositivoProduto.FirstOrDefault(x => x.GUID == dispositivoItem.GUID);
                        if (_DispositivoProduto == null)
                        {
                            _DispositivoProduto = new DispositivoProduto();
                            _DispositivoProduto.Edicao = DateTime.Now;
                            _DispositivoProduto.Inclusao = DateTime.Now;
                        }

                        _DispositivoProduto.GUID = dispositivoItem.GUID;

                        // The product is looked up directly in _context.Item first and
                        // ProdutoServico is used only as a fallback for GUIDs not yet present
                        // locally.
                        if (!string.IsNullOrEmpty(dispositivoItem.ItemGuid))
                        {
                            Guid ItemGuid = Guid.Parse(dispositivoItem.ItemGuid);

                            var existe = _context.Item.FirstOrDefault(x => x.GUID == ItemGuid);

                            if (existe != null)
                            {
                                _DispositivoProduto.ItemID = existe.ID;
                            }
                            else
                            {
                                var serviceItem = new Movimentacao.ProdutoServico(_context, _caminhoServidor, _guid, _token);

                                var itemExiste = serviceItem.BuscaOuCriacaoPorGuid(empresa, ItemGuid);

                                // Here a product that cannot be resolved aborts the device, where
                                // the other child blocks would keep the previous ItemID.
                                if (itemExiste != null)
                                    _DispositivoProduto.ItemID = itemExiste.ID;
                                else
                                    throw new Exception("Produto não encontrado");
                            }
                        }
                        else
                        {
                            throw new Exception("Produto não encontrado");
                        }

                        if (_DispositivoProduto.ID == 0)
                        {
                            objetoExiste.DispositivoProduto.Add(_DispositivoProduto);
                        }
                    }
                    #endregion

                    #region DispositivoParametro

                    // Parameter children are reconciled by GUID like the other collections, but
                    // unlike them they carry no Inclusao or Edicao timestamps.
                    for (int i = objetoExiste.DispositivoParametro.Count - 1; i >= 0; i--)
                    {
                        if (item.DispositivoParametro.All(x => x.GUID != objetoExiste.DispositivoParametro.ElementAt(i).GUID))
                        {
                            _context.DispositivoParametro.Remove(objetoExiste.DispositivoParametro.ElementAt(i));
                        }
                    }

                    foreach (var dispositivoParametro in item.DispositivoParametro)
                    {
                        var DispositivoParametro = objetoExiste.DispositivoParametro.FirstOrDefault(x => x.GUID == dispositivoParametro.GUID);
                        if (DispositivoParametro == null)
                        {
                            DispositivoParametro = new DispositivoParametro();
                        }

                        DispositivoParametro.GUID = dispositivoParametro.GUID;

                        // Ambiente, Comissao and Preco are optional on a parameter and are cleared
                        // when empty; only AtendimentoTipo is required.
                        if (!string.IsNullOrEmpty(dispositivoParametro.AmbienteGuid))
                        {
                            Guid AmbienteGuid = Guid.Parse(dispositivoParametro.AmbienteGuid);

                            ServiceImport.Aeb.AmbienteServico serviceAmbiente = new ServiceImport.Aeb.AmbienteServico(_context, _caminhoServidor, _guid, _token);

                            var ambienteExiste = serviceAmbiente.BuscaOuCriacaoPorGuid(empresa, AmbienteGuid);

                            if (ambienteExiste != null)
                                DispositivoParametro.AmbienteID = ambienteExiste.ID;
                        }
                        else
                        {
                            DispositivoParametro.AmbienteID = null;
                        }

                        // An empty AtendimentoTipoGuid aborts the whole device with an exception.
                        if (!string.IsNullOrEmpty(dispositivoParametro.AtendimentoTipoGuid))
                        {
                            Guid AtendimentoTipoGuid = Guid.Parse(dispositivoParametro.AtendimentoTipoGuid);

                            ServiceImport.Aeb.AtendimentoTipoServico serviceAtendimentoTipo = new ServiceImport.Aeb.AtendimentoTipoServico(_context, _caminhoServidor, _guid, _token);

                            var atendimentoTipoExiste = serviceAtendimentoTipo.BuscaOuCriacaoPorGuid(empresa, AtendimentoTipoGuid);

                            if (atendimentoTipoExiste != null)
                                DispositivoParametro.AtendimentoTipoID = atendimentoTipoExiste.ID;
                        }
                        else
                        {
                            throw new Exception("Tipo de atendimento não encontrado");
                        }

                        if (!string.IsNullOrEmpty(dispositivoParametro.ComissaoGuid))
                        {
                            Guid ComissaoGuid = Guid.Parse(dispositivoParametro.ComissaoGuid);

                            ServiceImport.Financeiro.ComissaoServico serviceComissao = new ServiceImport.Financeiro.ComissaoServico(_context, _caminhoServidor, _guid, _token);

                            var comissaoExiste = serviceComissao.BuscaOuCriacaoPorGuid(empresa, ComissaoGuid);

                            if (comissaoExiste != null)
                                DispositivoParametro.ComissaoID = comissaoExiste.ID;
                        }
                        else
                        {
                            DispositivoParametro.ComissaoID = null;
                        }

                        if (!string.IsNullOrEmpty(dispositivoParametro.PrecoGuid))
                        {
                            Guid PrecoGuid = Guid.Parse(dispositivoParametro.PrecoGuid);

                            ServiceImport.Movimentacao.PrecoServico servicePreco = new ServiceImport.Movimentacao.PrecoServico(_context, _caminhoServidor, _guid, _token);

                            var precoExiste = servicePreco.BuscaOuCriacaoPorGuid(empresa, PrecoGuid);

                            if (precoExiste != null)
                                DispositivoParametro.PrecoID = precoExiste.ID;
                        }
                        else
                        {
                            DispositivoParametro.PrecoID = null;
                        }

                        // New parameter rows, still at ID 0, are attached to the device so they
                        // are inserted along with it on Save.
                        if (DispositivoParametro.ID == 0)
                        {
                            objetoExiste.DispositivoParametro.Add(DispositivoParametro);
                        }
                    }
                    #endregion

                    #region DispositivoImpressoraMarketPlace

                    //caso existir regso a mais ele deletar itens que não tem no integrador
                    for (int i = objetoExiste.DispositivoImpressoraMarketPlace.Count - 1; i >= 0; i--)
                    {
                        // Marketplace printer mappings are reconciled by GUID like the other child
                        // collections.
                        if (item.DispositivoImpressoraMarketPlace.All(x => x.GUID != objetoExiste.DispositivoImpressoraMarketPlace.ElementAt(i).GUID))
                        {
                            _context.DispositivoImpressoraMarketPlace.Remove(objetoExiste.DispositivoImpressoraMarketPlace.ElementAt(i));
                        }
                    }

                    foreach (var dispositivoParametro in item.DispositivoImpressoraMarketPlace)
                    {
                        var DispositivoImpressoraMarketPlace = objetoExiste.DispositivoImpressoraMarketPlace.FirstOrDefault(x => x.GUID == dispositivoParametro.GUID);
                        if (DispositivoImpressoraMarketPlace == null)
                        {
                            DispositivoImpressoraMarketPlace = new DispositivoImpressoraMarketPlace();
                        }

                        DispositivoImpressoraMarketPlace.GUID = dispositivoParametro.GUID;
                        // MarketPlaceTipo is copied as-is, so each mapping pairs a marketplace
                        // type with one printer.
                        DispositivoImpressoraMarketPlace.MarketPlaceTipo = dispositivoParametro.MarketPlaceTipo;

                        if (!string.IsNullOrEmpty(dispositivoParametro.ImpressoraGuid))
                        {
                            Guid ImpressoraGuid = Guid.Parse(dispositivoParametro.ImpressoraGuid);

                            ServiceImport.Configuracao.ImpressoraServico serviceImpressora = new ImpressoraServico(_context, _caminhoServidor, _guid, _token);

                            var impressoraExiste = serviceImpressora.BuscaOuCriacaoPorGuid(empresa, ImpressoraGuid);

                            if (impressoraExiste != null)
                                DispositivoImpressoraMarketPlace.ImpressoraID = impressoraExiste.ID;
                        }
                        else
                        {
                            // Each marketplace printer mapping must name a printer; an empty
                            // ImpressoraGuid throws.
                            throw new Exception("Dispositivo: Impressora não encontrado");
                        }

                        if (DispositivoImpressoraMarketPlace.ID == 0)
                        {
                            objetoExiste.DispositivoImpressoraMarketPlace.Add(DispositivoImpressoraMarketPlace);
                        }
                    }
                    #endregion

                    // A new device is added to the set only after all its references and children
                    // are filled in; an existing one is already tracked.
                    if (isNew)
                    {
                        _context.Dispositivo.Add(objetoExiste);
                    }
                    // Saving inside the loop makes each device a separate commit and lets later
                    // devices in the same run find this one by GUID.
                    this._context.Save();
                }
            }
            catch (Exception ex)
            {
                // The rethrown exception carries only text built by InnerException.Exception with
                // the "Dispositivo: " prefix; since it is created from a string alone, it has no
                // InnerException and the original exception object is not attached.
                throw new Exception("Dispositivo: " + InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Returns the local device with this GUID, importing it from the server first when it is
        /// absent; returns null when the server has nothing for it.
        /// </summary>
        public Dispositivo BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var dispositivo = _context.Dispositivo.FirstOrDefault(x => x.GUID == guid);
            if (dispositivo != null)
            {
                return dispositivo;
            }
            else
            {
                // ObterPorGuid is inherited; its response is parsed as a list of devices, even
                // though only one GUID is asked for.
                var jsonDispositivo = JsonConvert.DeserializeObject<List<Dispositivo>>(this.ObterPorGuid("SincronizaDispositivo", empresa.GUID, guid));
                // Returning early on an empty result matters: passing an empty list to Sincroniza
                // would trigger the download of every device.
                if (jsonDispositivo == null || !jsonDispositivo.Any())
                    return null;
                // Any failure in this nested import surfaces here as the wrapped exception from
                // Sincroniza's catch.
                Sincroniza(empresa, jsonDispositivo.ToList());
                // The device is queried again so the caller gets the tracked entity with the ID
                // assigned by Save, or null if the payload held a different GUID.
                return _context.Dispositivo.FirstOrDefault(x => x.GUID == guid);
            }
        }
        /// <summary>
        /// Marks existing devices for an application update by storing the link and version from
        /// each view model; it imports nothing and makes no server calls.
        /// </summary>
        public void AtualizaAplicativo(Empresa empresa, List<DispositivoAtualizacaoViewModel> dispositivoAtualizacaoViewModel)
        {
            foreach (var item in dispositivoAtualizacaoViewModel)
            {
                // Guid.Parse throws on an invalid GUID, and since this method has no catch, the
                // exception reaches the caller before the Save below runs.
                var GuidItem = Guid.Parse(item.GUID);

                var existe = _context.Dispositivo.FirstOrDefault(x => x.GUID == GuidItem);

                // GUIDs with no local device are skipped silently rather than fetched from the
                // server.
                if (existe != null)
                {
                    existe.AtualizarVersao = true;
                    existe.AtualizarVersaoLink = item.Link;
                    existe.AtualizarVersaoNumero = item.Versao;
                }
            }

            // A single Save at the end commits every flagged device together, unlike Sincroniza,
            // which saves per device.
            this._context.Save();
        }
    }
}
