/*
 * Imports control-panel settings records (PainelControle, with general, fiscal and movement
 * sections) from a remote source into the local Entity Framework context and ties each one to a
 * given Empresa. Sincroniza uses the list passed in, or downloads the full list through ObterDados
 * when that list is empty. For each record it finds the local row by GUID or creates one, copies
 * the settings section by section, and turns each referenced GUID into a local ID. Some of those
 * IDs come from other services' BuscaOuCriacaoPorGuid and some from a plain lookup in the Item and
 * FormaPagamento sets. The context is saved once per record, and any failure is rethrown as a
 * plain Exception with a "Painel de Controle" prefix.
 */
using Infra.Resource;
using Models;
using Models.Configuracao;
using Models.Estoque;
using Models.Financeiro;
using Models.Fiscal;
using Models.Movimentacao;
using Models.dbo;
using Newtonsoft.Json;
using ServiceImport.Cadastro;
using ServiceImport.Estoque;
using ServiceImport.Fiscal;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using ServiceImport.Movimentacao;
using ServiceImport.Financeiro;

namespace ServiceImport.Configuracao
{
    /// <summary>
    /// Works on the _context, _caminhoServidor, _guid and _token members inherited from
    /// BaseServico. It passes them on unchanged to every helper service it creates, so all lookups
    /// run against the same context and credentials.
    /// </summary>
    public class PainelControleServico : BaseServico
    {
        /// <summary>
        /// Hands the context, server path, guid and token straight to BaseServico and does nothing
        /// else.
        /// </summary>
        public PainelControleServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        /// <summary>
        /// Forwards the same four values to the same base constructor as the overload above.
        /// </summary>
        public PainelControleServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        /// <summary>
        /// Upserts every PainelControle in retornoObjetos for the given empresa. A record is
        /// matched on its GUID, updated in place when it exists and added when it does not. Each
        /// record is saved before the next one is read. Passing an empty list means "fetch
        /// everything from the remote API first".
        /// </summary>
        public void Sincroniza(Empresa empresa, List<PainelControle> retornoObjetos)
        {
            try
            {
                // An empty list triggers the remote download. A null list makes Any throw
                // ArgumentNullException, which the last catch rewraps.
                if (!retornoObjetos.Any())
                {

                    // ObterDados comes from BaseServico. Its Success flag decides between parsing
                    // Message as JSON and raising Message as the error text.
                    GenericSimpleResult result = ObterDados("/api/SincronizaPainelControle/GetTodos?guid=");
                    if (result.Success)
                    {
                        // On success, Message holds the JSON array of panels. It replaces the
                        // parameter, so the loop below handles the downloaded records exactly like
                        // caller-supplied ones.
                        retornoObjetos = JsonConvert.DeserializeObject<List<PainelControle>>(result.Message);
                    }
                    else
                    {
                        // A failed download stops the whole import before any record is touched.
                        // The final catch then prefixes this message.
                        throw new Exception(result.Message);
                    }
                }

                // Each pass reads one incoming record and maps it onto a tracked local entity. The
                // pass ends with a save, so a record that fails leaves the records before it
                // already handled by _context.Save().
                foreach (var item in retornoObjetos)
                {
                    // Builds a local Guid from the incoming GUID's text form, so the query below
                    // compares against a plain variable. A value that is not a valid GUID throws
                    // FormatException here.
                    Guid guidPainel = Guid.Parse(item.GUID.ToString());
                    // This is a tracked query with no AsNoTracking, so every property changed
                    // below on an existing row is picked up by the save at the end of the pass.
                    PainelControle objeto = _context.PainelControle.FirstOrDefault(x => x.GUID == guidPainel);

                    // No local row with this GUID means a new, detached entity. Its ID stays 0,
                    // which is what the insert check near the end of the loop relies on.
                    if (objeto == null)
                        objeto = new PainelControle();

                    // The edit timestamp is overwritten on every import, for both new and existing
                    // rows. When the transported value is text, Convert.ToDateTime parses it with
                    // the current culture.
                    objeto.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    // Ownership always follows the empresa argument, so importing the same GUID
                    // for another empresa moves the row to that empresa.
                    objeto.EmpresaID = empresa.ID;

                    // The general section is created even when the incoming record has none. A new
                    // panel therefore always gets an empty PainelControleGeral rather than a null
                    // child.
                    if (objeto.PainelControleGeral == null)
                        objeto.PainelControleGeral = new PainelControleGeral();

                    // Without an incoming general section, the local values are left exactly as
                    // they were. Nothing is cleared.
                    if (item.PainelControleGeral != null)
                    {
                        // Every general field is copied as-is, including the SMTP host, port,
                        // address and password used for e-mail. The local copy mirrors the source
                        // exactly.
                        objeto.PainelControleGeral.GUID = item.PainelControleGeral.GUID;
                        objeto.PainelControleGeral.ParticipanteDocumentacao = item.PainelControleGeral.ParticipanteDocumentacao;
                        objeto.PainelControleGeral.ParticipanteEndereco = item.PainelControleGeral.ParticipanteEndereco;
                        objeto.PainelControleGeral.ParticipanteContatoTelefone = item.PainelControleGeral.ParticipanteContatoTelefone;
                        objeto.PainelControleGeral.ParticipanteContatoEmail = item.PainelControleGeral.ParticipanteContatoEmail;
                        objeto.PainelControleGeral.ParticipanteContatoCelular = item.PainelControleGeral.ParticipanteContatoCelular;
                        objeto.PainelControleGeral.ServicoAPI = item.PainelControleGeral.ServicoAPI;
                        objeto.PainelControleGeral.ServicoACBR = item.PainelControleGeral.ServicoACBR;
                        objeto.PainelControleGeral.SistemaUrl = item.PainelControleGeral.SistemaUrl;
                        objeto.PainelControleGeral.EmailConfigurar = item.PainelControleGeral.EmailConfigurar;
                        objeto.PainelControleGeral.EmailConfigurarSMTP = item.PainelControleGeral.EmailConfigurarSMTP;
                        objeto.PainelControleGeral.EmailConfigurarPorta = item.PainelControleGeral.EmailConfigurarPorta;
                        objeto.PainelControleGeral.EmailConfigurarEmail = item.PainelControleGeral.EmailConfigurarEmail;
                        objeto.PainelControleGeral.EmailConfigurarSenha = item.PainelControleGeral.EmailConfigurarSenha;
                        objeto.PainelControleGeral.ParticipanteEnderecoCepObrigatorio = item.PainelControleGeral.ParticipanteEnderecoCepObrigatorio;
                        objeto.PainelControleGeral.ParticipanteEnderecoBairroObrigatorio = item.PainelControleGeral.ParticipanteEnderecoBairroObrigatorio;
                    }

                    // The fiscal section follows the same rule as the general one: it is created
                    // when missing and left untouched when the incoming record carries no fiscal
                    // data.
                    if (objeto.PainelControleFiscal == null)
                        objeto.PainelControleFiscal = new PainelControleFiscal();

                    // The DFe e-mail template is resolved by its GUID to the local ID, as the
                    // Movimentacao templates below are.
                    if (item.PainelControleFiscal != null)
                    {
                        objeto.PainelControleFiscal.GUID = item.PainelControleFiscal.GUID;
                        objeto.PainelControleFiscal.PathSalvar = item.PainelControleFiscal.PathSalvar;
                        objeto.PainelControleFiscal.PathSchemas = item.PainelControleFiscal.PathSchemas;
                        objeto.PainelControleFiscal.ArquivosPathNFe = item.PainelControleFiscal.ArquivosPathNFe;
                        objeto.PainelControleFiscal.ArquivosPathCan = item.PainelControleFiscal.ArquivosPathCan;
                        objeto.PainelControleFiscal.ArquivosPathInu = item.PainelControleFiscal.ArquivosPathInu;
                        objeto.PainelControleFiscal.ArquivosPathDPEC = item.PainelControleFiscal.ArquivosPathDPEC;
                        objeto.PainelControleFiscal.ArquivosPathCCe = item.PainelControleFiscal.ArquivosPathCCe;
                        objeto.PainelControleFiscal.ArquivosPathEvento = item.PainelControleFiscal.ArquivosPathEvento;

                        // A null or empty template GUID clears the local link. A non-empty one is
                        // parsed and handed to ModeloEmailServico, which may find or create the
                        // template for this empresa.
                        if (!string.IsNullOrEmpty(item.PainelControleFiscal.DFeModeloEmailGUID))
                        {
                            Guid dfeModeloEmailGUID = Guid.Parse(item.PainelControleFiscal.DFeModeloEmailGUID);
                            ModeloEmailServico modeloEmailServico = new ModeloEmailServico(_context, _caminhoServidor, _guid, _token);
                            Models.dbo.ModeloEmail modeloEmail = modeloEmailServico.BuscaOuCriacaoPorGuid(empresa, dfeModeloEmailGUID);
                            // When BuscaOuCriacaoPorGuid returns null, DFeModeloEmailID keeps
                            // whatever value it already had. Only an empty GUID clears it.
                            if (modeloEmail != null)
                            {
                                objeto.PainelControleFiscal.DFeModeloEmailID = modeloEmail.ID;
                            }
                        }
                        else
                        {
                            // An empty GUID explicitly removes the template link, so the local row
                            // stops pointing at an old template.
                            objeto.PainelControleFiscal.DFeModeloEmailID = null;
                        }
                    }

                    // The movement section is created if absent, for the same reason as the other
                    // two sections.
                    if (objeto.PainelControleMovimentacao == null)
                        objeto.PainelControleMovimentacao = new PainelControleMovimentacao();

                    // All movement settings and their references are updated only when the
                    // incoming record includes this section.
                    if (item.PainelControleMovimentacao != null)
                    {
                        objeto.PainelControleMovimentacao.GUID = item.PainelControleMovimentacao.GUID;
                        objeto.PainelControleMovimentacao.EtiquetaProduto = item.PainelControleMovimentacao.EtiquetaProduto;
                        objeto.PainelControleMovimentacao.CaixaMostrarValoresFechamentoCaixa = item.PainelControleMovimentacao.CaixaMostrarValoresFechamentoCaixa;
                        objeto.PainelControleMovimentacao.CaixaValorMinimoDocumento = item.PainelControleMovimentacao.CaixaValorMinimoDocumento;
                        objeto.PainelControleMovimentacao.CaixaSincronizacaoAutomatica = item.PainelControleMovimentacao.CaixaSincronizacaoAutomatica;
                        // The two Rabbit synchronisation fields are copied together, so the flag
                        // and its mode stay consistent with the source.
                        objeto.PainelControleMovimentacao.CaixaSincronizacaoRabbit = item.PainelControleMovimentacao.CaixaSincronizacaoRabbit;
                        objeto.PainelControleMovimentacao.CaixaSincronizacaoRabbitPor = item.PainelControleMovimentacao.CaixaSincronizacaoRabbitPor;
                        objeto.PainelControleMovimentacao.CaixaFechamentoNaoImprimirConferencia = item.PainelControleMovimentacao.CaixaFechamentoNaoImprimirConferencia;
                        objeto.PainelControleMovimentacao.CaixaMostrarTotaisCaixa = item.PainelControleMovimentacao.CaixaMostrarTotaisCaixa;
                        objeto.PainelControleMovimentacao.CaixaWebSoDaBaixaEmDinheiro = item.PainelControleMovimentacao.CaixaWebSoDaBaixaEmDinheiro;
                        objeto.PainelControleMovimentacao.CaixaEstornarVendasConferencia = item.PainelControleMovimentacao.CaixaEstornarVendasConferencia;
                        objeto.PainelControleMovimentacao.CaixaMostrarTotaisTEF = item.PainelControleMovimentacao.CaixaMostrarTotaisTEF;
                        objeto.PainelControleMovimentacao.CaixaSolicitarCPF = item.PainelControleMovimentacao.CaixaSolicitarCPF;
                        objeto.PainelControleMovimentacao.CaixaEstornarPagamentoOutroCaixa = item.PainelControleMovimentacao.CaixaEstornarPagamentoOutroCaixa;
                        objeto.PainelControleMovimentacao.VendaPedirVendedor = item.PainelControleMovimentacao.VendaPedirVendedor;
                        objeto.PainelControleMovimentacao.VendaEditarVendedor = item.PainelControleMovimentacao.VendaEditarVendedor;
                        objeto.PainelControleMovimentacao.VendaSequencialDiario = item.PainelControleMovimentacao.VendaSequencialDiario;
                        objeto.PainelControleMovimentacao.VendaExibirSenhaImpressao = item.PainelControleMovimentacao.VendaExibirSenhaImpressao;
                        objeto.PainelControleMovimentacao.VendaPerguntarImprimirContaAssinada = item.PainelControleMovimentacao.VendaPerguntarImprimirContaAssinada;
                        objeto.PainelControleMovimentacao.VendaComEstoqueNegativo = item.PainelControleMovimentacao.VendaComEstoqueNegativo;
                        objeto.PainelControleMovimentacao.VendaProdutoComPrecoZero = item.PainelControleMovimentacao.VendaProdutoComPrecoZero;
                        objeto.PainelControleMovimentacao.VendaNaoImprimirTEF = item.PainelControleMovimentacao.VendaNaoImprimirTEF;
                        // A null limit on the incoming side becomes 0 locally. For example, a null
                        // VendaPDVBloquearValorAcima is stored as 0.
                        objeto.PainelControleMovimentacao.VendaPDVBloquearValorAcima = item.PainelControleMovimentacao.VendaPDVBloquearValorAcima ?? 0;
                        objeto.PainelControleMovimentacao.VendaEmissaoFechamento = item.PainelControleMovimentacao.VendaEmissaoFechamento;
                        objeto.PainelControleMovimentacao.EncomendaPorDistancia = item.PainelControleMovimentacao.EncomendaPorDistancia;

                        // Each reference below follows one of two patterns. With a resolving
                        // service, an empty GUID clears the ID, a found or created entity sets it,
                        // and a null result leaves the old ID in place. With a direct lookup, as
                        // for products and payment forms further down, a miss clears the ID.
                        if (!string.IsNullOrEmpty(item.PainelControleMovimentacao.VendaPlanoContaGUID))
                        {
                            Guid vendaPlanoContaGUID = Guid.Parse(item.PainelControleMovimentacao.VendaPlanoContaGUID);
                            // A new helper is built for each lookup. It shares this service's
                            // context and credentials, so the account row it returns belongs to
                            // the same context that is saved below.
                            PlanoContaServico planoContaServico = new PlanoContaServico(_context, _caminhoServidor, _guid, _token);
                            PlanoConta planoConta = planoContaServico.BuscaOuCriacaoPorGuid(empresa, vendaPlanoContaGUID);
                            // A null result means no local ID could be obtained. VendaPlanoContaID
                            // is then left at its previous value.
                            if (planoConta != null)
                            {
                                objeto.PainelControleMovimentacao.VendaPlanoContaID = planoConta.ID;
                            }
                        }
                        else
                        {
                            // An empty plan-of-accounts GUID removes the default account from
                            // sales settings.
                            objeto.PainelControleMovimentacao.VendaPlanoContaID = null;
                        }

                        // The default sales customer is resolved through ParticipanteServico. The
                        // default order seller further down uses the same service.
                        if (!string.IsNullOrEmpty(item.PainelControleMovimentacao.VendaClientePadraoGUID))
                        {
                            Guid vendaClientePadraoGUID = Guid.Parse(item.PainelControleMovimentacao.VendaClientePadraoGUID);
                            ParticipanteServico participanteServico = new ParticipanteServico(_context, _caminhoServidor, _guid, _token);
                            // BuscaOuCriacaoPorGuid takes the empresa as well as the GUID, so the
                            // customer is found or created in the context of that company.
                            Pessoa pessoa = participanteServico.BuscaOuCriacaoPorGuid(empresa, vendaClientePadraoGUID);
                            if (pessoa != null)
                            {
                                objeto.PainelControleMovimentacao.VendaClientePadraoID = pessoa.ID;
                            }
                        }
                        else
                        {
                            // Clearing the GUID remotely clears the default customer locally.
                            objeto.PainelControleMovimentacao.VendaClientePadraoID = null;
                        }

                        // The default sector follows the same clear / resolve / keep-on-null rule
                        // as the other service-backed references.
                        if (!string.IsNullOrEmpty(item.PainelControleMovimentacao.VendaSetorPadraoGUID))
                        {
                            Guid vendaSetorPadraoGUID = Guid.Parse(item.PainelControleMovimentacao.VendaSetorPadraoGUID);
                            SetorServico setorServico = new SetorServico(_context, _caminhoServidor, _guid, _token);
                            Setor setor = setorServico.BuscaOuCriacaoPorGuid(empresa, vendaSetorPadraoGUID);
                            if (setor != null)
                            {
                                objeto.PainelControleMovimentacao.VendaSetorPadraoID = setor.ID;
                            }
                        }
                        else
                        {
                            // An empty sector GUID drops the default sector.
                            objeto.PainelControleMovimentacao.VendaSetorPadraoID = null;
                        }

                        // The default price table is resolved through PrecoServico. A null result
                        // keeps the current VendaPrecoID.
                        if (!string.IsNullOrEmpty(item.PainelControleMovimentacao.VendaPrecoGUID))
                        {
                            Guid vendaPrecoGUID = Guid.Parse(item.PainelControleMovimentacao.VendaPrecoGUID);
                            PrecoServico precoServico = new PrecoServico(_context, _caminhoServidor, _guid, _token);
                            Preco preco = precoServico.BuscaOuCriacaoPorGuid(empresa, vendaPrecoGUID);
                            if (preco != null)
                            {
                                objeto.PainelControleMovimentacao.VendaPrecoID = preco.ID;
                            }
                        }
                        else
                        {
                            // An empty price GUID removes the default price table.
                            objeto.PainelControleMovimentacao.VendaPrecoID = null;
                        }

                        // The sales e-mail template uses ModeloEmailServico, as the DFe and quote
                        // templates do. Each of the three gets its own helper instance.
                        if (!string.IsNullOrEmpty(item.PainelControleMovimentacao.VendaModeloEmailGUID))
                        {
                            Guid vendaModeloEmailGUID = Guid.Parse(item.PainelControleMovimentacao.VendaModeloEmailGUID);
                            ModeloEmailServico modeloEmailServico = new ModeloEmailServico(_context, _caminhoServidor, _guid, _token);
                            Models.dbo.ModeloEmail modeloEmail = modeloEmailServico.BuscaOuCriacaoPorGuid(empresa, vendaModeloEmailGUID);
                            if (modeloEmail != null)
                            {
                                objeto.PainelControleMovimentacao.VendaModeloEmailID = modeloEmail.ID;
                            }
                        }
                        else
                        {
                            // An empty GUID unlinks the sales e-mail template.
                            objeto.PainelControleMovimentacao.VendaModeloEmailID = null;
                        }

                        // The sales operation nature is typed as Models.Fiscal.NaturezaOperacao to
                        // pick that specific model among the imported namespaces.
                        if (!string.IsNullOrEmpty(item.PainelControleMovimentacao.VendaNaturezaOperacaoGUID))
                        {
                            Guid vendaNaturezaOperacaoGUID = Guid.Parse(item.PainelControleMovimentacao.VendaNaturezaOperacaoGUID);
                            NaturezaOperacaoServico naturezaOperacaoServico = new NaturezaOperacaoServico(_context, _caminhoServidor, _guid, _token);
                            Models.Fiscal.NaturezaOperacao naturezaOperacao = naturezaOperacaoServico.BuscaOuCriacaoPorGuid(empresa, vendaNaturezaOperacaoGUID);
                            if (naturezaOperacao != null)
                            {
                                objeto.PainelControleMovimentacao.VendaNaturezaOperacaoID = naturezaOperacao.ID;
                            }
                        }
                        else
                        {
                            // An empty GUID clears the default operation nature.
                            objeto.PainelControleMovimentacao.VendaNaturezaOperacaoID = null;
                        }

                        // The cash-register operation is resolved through OperacaoServico. A null
                        // result keeps the current CaixaOperacaoID.
                        if (!string.IsNullOrEmpty(item.PainelControleMovimentacao.CaixaOperacaoGUID))
                        {
                            Guid caixaOperacaoGUID = Guid.Parse(item.PainelControleMovimentacao.CaixaOperacaoGUID);
                            OperacaoServico operacaoServico = new OperacaoServico(_context, _caminhoServidor, _guid, _token);
                            Operacao operacao = operacaoServico.BuscaOuCriacaoPorGuid(empresa, caixaOperacaoGUID);
                            if (operacao != null)
                            {
                                objeto.PainelControleMovimentacao.CaixaOperacaoID = operacao.ID;
                            }
                        }
                        else
                        {
                            // An empty GUID clears the cash-register operation.
                            objeto.PainelControleMovimentacao.CaixaOperacaoID = null;
                        }

                        // This plain flag sits between the reference blocks and is copied
                        // directly, with no lookup.
                        objeto.PainelControleMovimentacao.OrcamentoSequencialDiario = item.PainelControleMovimentacao.OrcamentoSequencialDiario;

                        // The quote e-mail template follows the same rule as the other template
                        // references.
                        if (!string.IsNullOrEmpty(item.PainelControleMovimentacao.OrcamentoModeloEmailGUID))
                        {
                            Guid orcamentoModeloEmailGUID = Guid.Parse(item.PainelControleMovimentacao.OrcamentoModeloEmailGUID);
                            ModeloEmailServico modeloEmailServico = new ModeloEmailServico(_context, _caminhoServidor, _guid, _token);
                            Models.dbo.ModeloEmail modeloEmail = modeloEmailServico.BuscaOuCriacaoPorGuid(empresa, orcamentoModeloEmailGUID);
                            if (modeloEmail != null)
                            {
                                objeto.PainelControleMovimentacao.OrcamentoModeloEmailID = modeloEmail.ID;
                            }
                        }
                        else
                        {
                            // An empty GUID unlinks the quote e-mail template.
                            objeto.PainelControleMovimentacao.OrcamentoModeloEmailID = null;
                        }

                        // These order (Encomenda) flags are copied directly. The product and
                        // payment references after them need lookups.
                        objeto.PainelControleMovimentacao.EncomendaSequencialDiario = item.PainelControleMovimentacao.EncomendaSequencialDiario;
                        objeto.PainelControleMovimentacao.EncomendaBairroPorEstabelecimento = item.PainelControleMovimentacao.EncomendaBairroPorEstabelecimento;
                        objeto.PainelControleMovimentacao.EncomendaExibirSenhaImpressao = item.PainelControleMovimentacao.EncomendaExibirSenhaImpressao;
                        objeto.PainelControleMovimentacao.EncomendaImportarEmAberto = item.PainelControleMovimentacao.EncomendaImportarEmAberto;
                        objeto.PainelControleMovimentacao.EncomendaIniciarEmProducao = item.PainelControleMovimentacao.EncomendaIniciarEmProducao;
                        objeto.PainelControleMovimentacao.EncomendaNaoImprimirEmProducaoExclusao = item.PainelControleMovimentacao.EncomendaNaoImprimirEmProducaoExclusao;
                        objeto.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFrete = item.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFrete;

                        // The marketplace default product is looked up only in the local Item set,
                        // never fetched or created. This differs from the service-backed
                        // references above.
                        if (!string.IsNullOrEmpty(item.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultGUID))
                        {
                            Guid EncomendaMarketPlaceProdutoDefaultGUID = Guid.Parse(item.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultGUID);
                            // AsNoTracking reads only the ID. The Item entity itself is not
                            // attached, and only its key is stored on the panel.
                            Item prod = _context.Item.AsNoTracking().FirstOrDefault(x => x.GUID == EncomendaMarketPlaceProdutoDefaultGUID);
                            if (prod != null)
                            {
                                objeto.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultID = prod.ID;
                            }
                            else
                            {
                                // A GUID with no matching local product clears the link instead of
                                // keeping the old ID. For example, a product not yet imported
                                // leaves EncomendaMarketPlaceProdutoDefaultID null.
                                objeto.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultID = null;
                            }
                        }
                        else
                        {
                            // An empty GUID also clears the default product.
                            objeto.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultID = null;
                        }

                        // The marketplace default payment form is looked up in FormaPagamento with
                        // the same local-only, clear-on-miss rule as the products.
                        if (!string.IsNullOrEmpty(item.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultGUID))
                        {
                            Guid EncomendaMarketPlaceFormaPagamentoDefaultGUID = Guid.Parse(item.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultGUID);
                            FormaPagamento formaPagamento = _context.FormaPagamento.AsNoTracking().FirstOrDefault(x => x.GUID == EncomendaMarketPlaceFormaPagamentoDefaultGUID);
                            if (formaPagamento != null)
                            {
                                objeto.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultID = formaPagamento.ID;
                            }
                            else
                            {
                                // With no local payment form for that GUID, the default payment
                                // form is cleared.
                                objeto.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultID = null;
                            }
                        }
                        else
                        {
                            objeto.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultID = null;
                        }

                        // The marketplace freight product is a second, separate Item reference. It
                        // is resolved the same way as the default product.
                        if (!string.IsNullOrEmpty(item.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFreteGUID))
                        {
                            Guid EncomendaMarketPlaceProdutoFreteGUID = Guid.Parse(item.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFreteGUID);
                            Item prod = _context.Item.AsNoTracking().FirstOrDefault(x => x.GUID == EncomendaMarketPlaceProdutoFreteGUID);
                            if (prod != null)
                            {
                                objeto.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFreteID = prod.ID;
                            }
                            else
                            {
                                // A freight product not present locally clears
                                // EncomendaMarketPlaceProdutoFreteID.
                                objeto.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFreteID = null;
                            }
                        }
                        else
                        {
                            objeto.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFreteID = null;
                        }

                        // The default order seller is a Pessoa resolved through
                        // ParticipanteServico, like the default sales customer, so it may be
                        // created if missing.
                        if (!string.IsNullOrEmpty(item.PainelControleMovimentacao.EncomendaVendedorDefaultGUID))
                        {
                            Guid encomendaVendedorDefaultGUID = Guid.Parse(item.PainelControleMovimentacao.EncomendaVendedorDefaultGUID);
                            ParticipanteServico participanteServico = new ParticipanteServico(_context, _caminhoServidor, _guid, _token);
                            Pessoa vendedor = participanteServico.BuscaOuCriacaoPorGuid(empresa, encomendaVendedorDefaultGUID);
                            if (vendedor != null)
                            {
                                objeto.PainelControleMovimentacao.EncomendaVendedorDefaultID = vendedor.ID;
                            }
                        }
                        else
                        {
                            // An empty GUID removes the default seller.
                            objeto.PainelControleMovimentacao.EncomendaVendedorDefaultID = null;
                        }

                        // Remaining movement settings are copied directly. Nullable sources are
                        // defaulted where the local column needs a value.
                        objeto.PainelControleMovimentacao.OrdemServicoSequencialDiario = item.PainelControleMovimentacao.OrdemServicoSequencialDiario;
                        objeto.PainelControleMovimentacao.ProducaoExibirCodigoProduto = item.PainelControleMovimentacao.ProducaoExibirCodigoProduto;
                        objeto.PainelControleMovimentacao.VersaoMobile = item.PainelControleMovimentacao.VersaoMobile;
                        objeto.PainelControleMovimentacao.ImpressaoTermicaProducao = item.PainelControleMovimentacao.ImpressaoTermicaProducao;
                        objeto.PainelControleMovimentacao.ImpressaoProducaoSeparado = item.PainelControleMovimentacao.ImpressaoProducaoSeparado;
                        objeto.PainelControleMovimentacao.TabelaPrecoCasaDecimalQde = item.PainelControleMovimentacao.TabelaPrecoCasaDecimalQde;
                        // Each null integration flag is stored as false. For example, an incoming
                        // null IntegrarSistemaComIPOSWebVenda becomes false locally.
                        objeto.PainelControleMovimentacao.IntegrarSistemaComIPOSWeb = item.PainelControleMovimentacao.IntegrarSistemaComIPOSWeb ?? false;
                        objeto.PainelControleMovimentacao.IntegrarSistemaComIPOSWebEncomenda = item.PainelControleMovimentacao.IntegrarSistemaComIPOSWebEncomenda ?? false;
                        objeto.PainelControleMovimentacao.IntegrarSistemaComIPOSWebOrcamento = item.PainelControleMovimentacao.IntegrarSistemaComIPOSWebOrcamento ?? false;
                        objeto.PainelControleMovimentacao.IntegrarSistemaComIPOSWebVenda = item.PainelControleMovimentacao.IntegrarSistemaComIPOSWebVenda ?? false;
                        // Unlike the neighbouring flags, this one is assigned without a default,
                        // so its value passes through exactly as received.
                        objeto.PainelControleMovimentacao.IntegrarSistemaComIPOSWebRabbit = item.PainelControleMovimentacao.IntegrarSistemaComIPOSWebRabbit;
                        // A null integration type is stored as 0.
                        objeto.PainelControleMovimentacao.IntegrarSistemaComIPOSWebTipo = item.PainelControleMovimentacao.IntegrarSistemaComIPOSWebTipo ?? 0;
                        // A null return-value mode is stored as 0.
                        objeto.PainelControleMovimentacao.TrocaDevolucaoValorPor = item.PainelControleMovimentacao.TrocaDevolucaoValorPor ?? 0;
                        objeto.PainelControleMovimentacao.TrocaDevolucaoMudarFormaPagamento = item.PainelControleMovimentacao.TrocaDevolucaoMudarFormaPagamento;
                        objeto.PainelControleMovimentacao.PedirMotivoMovimentoCancelar = item.PainelControleMovimentacao.PedirMotivoMovimentoCancelar;
                        objeto.PainelControleMovimentacao.PedirMotivoMovimentoEstorno = item.PainelControleMovimentacao.PedirMotivoMovimentoEstorno;
                        objeto.PainelControleMovimentacao.EstoqueTipo = item.PainelControleMovimentacao.EstoqueTipo;
                        objeto.PainelControleMovimentacao.ComandaMesaTaxaServico = item.PainelControleMovimentacao.ComandaMesaTaxaServico;

                        // The service-charge product is looked up locally only. A miss or an empty
                        // GUID clears ComandaMesaTaxaServicoProdutoID.
                        if (!string.IsNullOrEmpty(item.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoGUID))
                        {
                            Guid ComandaMesaTaxaServicoProdutoGUID = Guid.Parse(item.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoGUID);
                            Item prod = _context.Item.AsNoTracking().FirstOrDefault(x => x.GUID == ComandaMesaTaxaServicoProdutoGUID);
                            if (prod != null)
                            {
                                objeto.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoID = prod.ID;
                            }
                            else
                            {
                                // A service-charge product that does not exist locally clears the
                                // link.
                                objeto.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoID = null;
                            }
                        }
                        else
                        {
                            objeto.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoID = null;
                        }
                    }

                    // An ID of 0 marks an entity created in this pass. Only those entities get
                    // their creation date and GUID and are added to the set; existing rows are
                    // already tracked.
                    if (objeto.ID == 0)
                    {
                        // The creation date is taken from the source only on insert, so
                        // re-importing a record never changes its original Inclusao.
                        objeto.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        // The GUID is written only on insert. It is the key used to find this row
                        // again on the next import.
                        objeto.GUID = item.GUID;
                        // Adding the root also queues the new child sections created above for
                        // insert, because they hang off this entity's navigation properties.
                        _context.PainelControle.Add(objeto);
                    }

                    // Saving inside the loop stores each panel individually, together with
                    // anything the helper services added to the shared context for it.
                    _context.Save();

                }
            }
            catch (DbEntityValidationException err)
            {
                // Validation failures are rethrown with only their message and a "Painel de
                // Controle :" prefix. This catch must stay before the general Exception catch so
                // it is reached.
                throw new Exception("Painel de Controle :" + err.Message);
            }
            catch (DbUpdateException err)
            {
                // Database update failures are rewrapped with the same prefix. This catch must
                // also precede the general catch.
                throw new Exception("Painel de Controle :" + err.Message);
            }
            catch (Exception err)
            {
                // Every other failure lands here, including download errors, bad GUID strings and
                // a null list. The message is built by InnerException.Exception and carries the
                // "Painel de Controle: " prefix.
                throw new Exception("Painel de Controle: " + InnerException.Exception(err, false));
            }
        }
    }
}
