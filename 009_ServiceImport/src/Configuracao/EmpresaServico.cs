/*
 * Copies company records and their establishments from a remote API into the local Entity
 * Framework context, matching every record and child row by GUID so repeated runs update rows
 * instead of duplicating them. Sincroniza takes a list of companies, or downloads all of them when
 * the list is empty, then for each one copies scalar fields, reconciles each child collection,
 * resolves referenced rows through sibling services built on the same context and credentials, and
 * saves. BuscaOuCriacaoEstabelecimentoPorGuid reads locally first and falls back to a full
 * Sincroniza run. Monitoramento flags one stored company. Failures are rethrown as plain
 * exceptions with a prefixed message.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;

namespace ServiceImport.Configuracao
{
    /// <summary>
    /// Service that writes synchronized company data through the _context, _caminhoServidor, _guid
    /// and _token values it gets from BaseServico; the same four values are handed to every helper
    /// service it creates, so all reads and writes share one change tracker.
    /// </summary>
    public class EmpresaServico : BaseServico
    {
        /// <summary>
        /// Forwards the context and connection values unchanged to BaseServico; nothing else is set
        /// up here.
        /// </summary>
        public EmpresaServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Takes the context by ref for callers that hold it that way, but forwards it to the base
        /// constructor exactly like the other overload, so both leave the service in the same
        /// state.
        /// </summary>
        public EmpresaServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Upserts each company: looks up the local row by GUID, overwrites its fields, reconciles
        /// partners and establishments along with their child lists, and calls _context.Save once
        /// per company. Because saving happens inside the loop, companies handled before a failure
        /// stay saved while the failing one and those after it are not written.
        /// </summary>
        public void Sincroniza(List<Empresa> retornoObjetos)
        {
            // Every failure, including ones raised by the helper services, ends in one of the
            // catch blocks below and leaves as a new Exception with an "Empresa" prefix.
            try
            {
                // An empty list means "sync everything": the full company list is downloaded
                // first. BuscaOuCriacaoEstabelecimentoPorGuid relies on this by passing a new
                // empty list. A null list makes Any throw ArgumentNullException, which the general
                // catch rewraps.
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult retorno = ObterDados($"/api/SincronizaEmpresa/GetTodos?guid=");
                    // When the call reports failure, its Message text becomes the exception
                    // message, so the API's error reaches the caller with the "Empresa:" prefix
                    // added by the general catch.
                    if (retorno.Success)
                    {
                        // The JSON body carried in Message replaces the parameter; only this local
                        // variable changes, so the caller's list object is left untouched.
                        retornoObjetos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Empresa>>(retorno.Message);
                    }
                    else
                        throw new Exception(retorno.Message);
                }
                foreach (var obj in retornoObjetos)
                {
                    // The GUID goes through its string form and Guid.Parse so it can be compared
                    // with the stored Guid; a value that isn't a valid GUID throws
                    // FormatException.
                    var guid = Guid.Parse(obj.GUID.ToString());
                    // Estabelecimento is loaded eagerly so the GUID lookups further down see the
                    // establishments already stored for this company.
                    var objetoExiste = _context.Empresa.Include(i => i.Estabelecimento).FirstOrDefault(x => x.GUID == guid);
                    // A missing company becomes a new entity whose ID is 0; the check before
                    // saving uses that zero to decide whether to add it to the context.
                    if (objetoExiste == null)
                        objetoExiste = new Empresa();
                    // Convert.ToDateTime parses with the current culture, so the formatted text
                    // must match the machine's date format; a null string gives DateTime.MinValue.
                    objetoExiste.Edicao = Convert.ToDateTime(obj.EdicaoFormatado);
                    objetoExiste.Codigo = obj.Codigo;
                    objetoExiste.CNPJBase = obj.CNPJBase;
                    objetoExiste.Nome = obj.Nome;
                    objetoExiste.Logo = obj.Logo;
                    objetoExiste.Ativo = obj.Ativo;
                    objetoExiste.RazaoSocial = obj.RazaoSocial;
                    objetoExiste.MultiEmpresa = obj.MultiEmpresa;
                    // Deletes local partners whose GUID is absent from the incoming list. The loop
                    // runs from the end and reads by ElementAt so that, if a removal also drops
                    // the entity from the collection, the positions not yet visited stay the same.
                    // Example: local A, B, C and incoming A, C delete only B.
                    for (var i = objetoExiste.EmpresaSocio.Count - 1; i >= 0; i--)
                        if (obj.EmpresaSocio.All(x => x.GUID != objetoExiste.EmpresaSocio.ElementAt(i).GUID))
                            _context.EmpresaSocio.Remove(objetoExiste.EmpresaSocio.ElementAt(i));
                    // Updates partners that match by GUID and creates the rest; a new partner is
                    // attached only after its person has been resolved below.
                    foreach (var socio in obj.EmpresaSocio)
                    {
                        var empresaSocio = objetoExiste.EmpresaSocio.FirstOrDefault(x => x.GUID == socio.GUID);
                        if (empresaSocio == null)
                            empresaSocio = new EmpresaSocio();
                        empresaSocio.GUID = socio.GUID;
                        empresaSocio.Percentual = socio.Percentual;
                        // Without a PessoaGUID the person link is left as it was, and a partner
                        // that is new is never added to the company.
                        if (!string.IsNullOrEmpty(socio.PessoaGUID))
                        {
                            var pessoaGuid = Guid.Parse(socio.PessoaGUID);
                            // The participant service shares this context, so any person it
                            // creates or loads is tracked by the same Save call below.
                            Cadastro.ParticipanteServico participanteServico = new Cadastro.ParticipanteServico(_context, _caminhoServidor, _guid, _token);
                            Pessoa pessoa = participanteServico.BuscaOuCriacaoPorGuid(objetoExiste, pessoaGuid);
                            // If no person can be found or created, a new partner is dropped,
                            // while an existing one keeps its previous PessoaID but still takes
                            // the GUID and Percentual copied above.
                            if (pessoa != null)
                            {
                                empresaSocio.PessoaID = pessoa.ID;
                                // ID 0 marks a partner that isn't stored yet; existing ones are
                                // already in the collection and must not be added a second time.
                                if (empresaSocio.ID == 0)
                                    objetoExiste.EmpresaSocio.Add(empresaSocio);
                            }
                        }
                    }
                    // Each incoming establishment is matched by GUID and updated or created. No
                    // removal pass runs here, so local establishments missing from the payload
                    // stay.
                    foreach (var estabelecimento in obj.Estabelecimento)
                    {
                        Estabelecimento estabelecimentoLocal = objetoExiste != null ? objetoExiste.Estabelecimento.FirstOrDefault(x => x.GUID == estabelecimento.GUID) : new Estabelecimento();
                        // A GUID with no local match gets a new establishment with ID 0, which is
                        // added to the company at the end of this iteration.
                        if (estabelecimentoLocal == null)
                            estabelecimentoLocal = new Estabelecimento();
                        // From here on, every field is overwritten with the incoming value,
                        // including null ones, so local edits to these fields do not survive a
                        // sync.
                        estabelecimentoLocal.GUID = estabelecimento.GUID;
                        estabelecimentoLocal.Nome = estabelecimento.Nome;
                        estabelecimentoLocal.RazaoSocial = estabelecimento.RazaoSocial;
                        estabelecimentoLocal.CEP = estabelecimento.CEP;
                        estabelecimentoLocal.Bairro = estabelecimento.Bairro;
                        estabelecimentoLocal.CNAE = estabelecimento.CNAE;
                        estabelecimentoLocal.CNPJ = estabelecimento.CNPJ;
                        estabelecimentoLocal.Codigo = estabelecimento.Codigo;
                        estabelecimentoLocal.Complemento = estabelecimento.Complemento;
                        estabelecimentoLocal.Contabilista = estabelecimento.Contabilista;
                        // Nullable incoming flags are turned into false when absent, since the
                        // local properties receiving them take a plain value.
                        estabelecimentoLocal.ContabilistaPortal = estabelecimento.ContabilistaPortal ?? false;
                        estabelecimentoLocal.DanfeTipo = estabelecimento.DanfeTipo;
                        estabelecimentoLocal.Exigibilidade = estabelecimento.Exigibilidade;
                        estabelecimentoLocal.FormaEmissao = estabelecimento.FormaEmissao;
                        estabelecimentoLocal.FraseSecreta = estabelecimento.FraseSecreta;
                        estabelecimentoLocal.IE = estabelecimento.IE;
                        estabelecimentoLocal.IM = estabelecimento.IM;
                        estabelecimentoLocal.IncentivadorCultural = estabelecimento.IncentivadorCultural ?? false;
                        // An empty or null start date is stored as null instead of being parsed;
                        // any other text is parsed with the current culture.
                        estabelecimentoLocal.InicioAtividade = string.IsNullOrEmpty(estabelecimento.InicioAtividadeFormatado) ? (DateTime?)null : Convert.ToDateTime(estabelecimento.InicioAtividadeFormatado);
                        estabelecimentoLocal.LogoPrefeitura = estabelecimento.LogoPrefeitura;
                        estabelecimentoLocal.Logradouro = estabelecimento.Logradouro;
                        estabelecimentoLocal.Matriz = estabelecimento.Matriz;
                        estabelecimentoLocal.MunicipioID = estabelecimento.MunicipioID;
                        estabelecimentoLocal.NIRE = estabelecimento.NIRE;
                        estabelecimentoLocal.NaturezaOperacao = estabelecimento.NaturezaOperacao;
                        estabelecimentoLocal.Numero = estabelecimento.Numero;
                        estabelecimentoLocal.Prefeitura = estabelecimento.Prefeitura;
                        estabelecimentoLocal.Regime = estabelecimento.Regime;
                        estabelecimentoLocal.RegimeEspecial = estabelecimento.RegimeEspecial;
                        estabelecimentoLocal.SenhaWeb = estabelecimento.SenhaWeb;
                        estabelecimentoLocal.SituacaoTributaria = estabelecimento.SituacaoTributaria;
                        estabelecimentoLocal.UsuarioWeb = estabelecimento.UsuarioWeb;
                        estabelecimentoLocal.WebService = estabelecimento.WebService;
                        estabelecimentoLocal.WebServiceAguardar = estabelecimento.WebServiceAguardar;
                        estabelecimentoLocal.WebServiceAjustarAut = estabelecimento.WebServiceAjustarAut ?? false;
                        estabelecimentoLocal.WebServiceAmbiente = estabelecimento.WebServiceAmbiente;
                        estabelecimentoLocal.WebServiceAmbiente = estabelecimento.WebServiceAmbiente;
                        estabelecimentoLocal.WebServiceIntervalo = estabelecimento.WebServiceIntervalo;
                        estabelecimentoLocal.WebServiceSalvarSOAP = estabelecimento.WebServiceSalvarSOAP;
                        estabelecimentoLocal.WebServiceTentativas = estabelecimento.WebServiceTentativas;
                        estabelecimentoLocal.WebServiceUF = estabelecimento.WebServiceUF;
                        estabelecimentoLocal.WebServiceVisualizar = estabelecimento.WebServiceVisualizar ?? false;
                        estabelecimentoLocal.PedirVendedor = estabelecimento.PedirVendedor ?? false;
                        estabelecimentoLocal.PedirSenhaVendedor = estabelecimento.PedirSenhaVendedor ?? false;
                        estabelecimentoLocal.PosConferencia = estabelecimento.PosConferencia ?? false;
                        estabelecimentoLocal.ImpressaoTipo = estabelecimento.ImpressaoTipo;
                        estabelecimentoLocal.ImpressaoTempo = estabelecimento.ImpressaoTempo;
                        estabelecimentoLocal.ImpressaoModalidadeBalcao = estabelecimento.ImpressaoModalidadeBalcao;
                        estabelecimentoLocal.ImpressaoModalidadeComanda = estabelecimento.ImpressaoModalidadeComanda;
                        estabelecimentoLocal.ImpressaoModalidadeEncomenda = estabelecimento.ImpressaoModalidadeEncomenda;
                        estabelecimentoLocal.ImpressaoModalidadeMesa = estabelecimento.ImpressaoModalidadeMesa;
                        estabelecimentoLocal.TEF = estabelecimento.TEF;
                        estabelecimentoLocal.TEFOperadora = estabelecimento.TEFOperadora;
                        estabelecimentoLocal.TEFRegistro = estabelecimento.TEFRegistro;
                        estabelecimentoLocal.CobraTaxaServico = estabelecimento.CobraTaxaServico;
                        estabelecimentoLocal.PermitirSangriaComValorNegativo = estabelecimento.PermitirSangriaComValorNegativo;
                        estabelecimentoLocal.VendaMostrarCampoObservacao = estabelecimento.VendaMostrarCampoObservacao ?? false;
                        estabelecimentoLocal.VendaEscolherUnidadeMedida = estabelecimento.VendaEscolherUnidadeMedida ?? false;
                        estabelecimentoLocal.BloquearAposConferencia = estabelecimento.BloquearAposConferencia ?? false;
                        estabelecimentoLocal.ConferenciaEnderecoSeparado = estabelecimento.ConferenciaEnderecoSeparado ?? false;
                        estabelecimentoLocal.AcompanharProducao = estabelecimento.AcompanharProducao;
                        estabelecimentoLocal.AcompanharProducaoImprimirMesmoComAcompanhamento = estabelecimento.AcompanharProducaoImprimirMesmoComAcompanhamento;
                        // A missing value becomes 0 here, in the same way the nullable flags
                        // become false.
                        estabelecimentoLocal.AcompanharProducaoPor = estabelecimento.AcompanharProducaoPor ?? 0;
                        estabelecimentoLocal.AcompanharProducaoSenha = estabelecimento.AcompanharProducaoSenha;
                        estabelecimentoLocal.PosicaoCaixaVendaPorFormaPagamento = estabelecimento.PosicaoCaixaVendaPorFormaPagamento;
                        estabelecimentoLocal.PosicaoCaixaVendaPorProduto = estabelecimento.PosicaoCaixaVendaPorProduto;
                        estabelecimentoLocal.PosicaoCaixaVendaPorEntregador = estabelecimento.PosicaoCaixaVendaPorEntregador;
                        estabelecimentoLocal.PosicaoCaixaVendaPorVendedor = estabelecimento.PosicaoCaixaVendaPorVendedor;
                        estabelecimentoLocal.PosicaoCaixaVendaPorCategoria = estabelecimento.PosicaoCaixaVendaPorCategoria;
                        estabelecimentoLocal.PosicaoCaixaAdiantamentoOutroCaixaDetalhe = estabelecimento.PosicaoCaixaAdiantamentoOutroCaixaDetalhe;
                        estabelecimentoLocal.PosicaoCaixaVendaDatalhadaPorFormaPagamento = estabelecimento.PosicaoCaixaVendaDatalhadaPorFormaPagamento ?? false;
                        estabelecimentoLocal.ImpressaoMensagemRodape = estabelecimento.ImpressaoMensagemRodape;
                        estabelecimentoLocal.CardapioDigital = estabelecimento.CardapioDigital;
                        estabelecimentoLocal.CardapioDigitalTerceiro = estabelecimento.CardapioDigitalTerceiro;
                        estabelecimentoLocal.CardapioDigitalExibirImagemDetalheProduto = estabelecimento.CardapioDigitalExibirImagemDetalheProduto;
                        estabelecimentoLocal.CardapioDigitalExibirImagemProduto = estabelecimento.CardapioDigitalExibirImagemProduto;
                        estabelecimentoLocal.CardapioDigitalModelo = estabelecimento.CardapioDigitalModelo;
                        estabelecimentoLocal.CardapioDigitalTipo = estabelecimento.CardapioDigitalTipo;
                        estabelecimentoLocal.PedirLocalizacaoComanda = estabelecimento.PedirLocalizacaoComanda;
                        estabelecimentoLocal.PedirLocalizacaoMesa = estabelecimento.PedirLocalizacaoMesa;
                        estabelecimentoLocal.ConferenciaApenasItensPrincipais = estabelecimento.ConferenciaApenasItensPrincipais;
                        estabelecimentoLocal.ConferenciaNaoImprimirObservacao = estabelecimento.ConferenciaNaoImprimirObservacao;
                        estabelecimentoLocal.ConferenciaUmaLinhaPorProduto = estabelecimento.ConferenciaUmaLinhaPorProduto;
                        estabelecimentoLocal.ContaReceberNaoDeixarExcluirVinculadaVenda = estabelecimento.ContaReceberNaoDeixarExcluirVinculadaVenda;
                        estabelecimentoLocal.BloquearDesconto = estabelecimento.BloquearDesconto;
                        estabelecimentoLocal.BloquearDescontoPercentual = estabelecimento.BloquearDescontoPercentual;
                        estabelecimentoLocal.MovimentoCalcularImpostos = estabelecimento.MovimentoCalcularImpostos;
                        estabelecimentoLocal.VendaWebSelecionarSetor = estabelecimento.VendaWebSelecionarSetor;
                        estabelecimentoLocal.ReservarEncomendaEmAberto = estabelecimento.ReservarEncomendaEmAberto;
                        estabelecimentoLocal.UtilizarRegraDesconto = estabelecimento.UtilizarRegraDesconto;
                        estabelecimentoLocal.MesaObrigarInformarQtdePessoas = estabelecimento.MesaObrigarInformarQtdePessoas;
                        estabelecimentoLocal.MesaObrigarInformarQtdePessoasPorInformacoes = estabelecimento.MesaObrigarInformarQtdePessoasPorInformacoes;
                        estabelecimentoLocal.VendaAbrirTelaCheque = estabelecimento.VendaAbrirTelaCheque;
                        estabelecimentoLocal.VendaAbrirTelaCartao = estabelecimento.VendaAbrirTelaCartao;
                        // The incoming record names the price list by GUID; PrecoServico turns it
                        // into a local ID, possibly creating the row. An empty GUID, or a lookup
                        // that returns null, clears PrecoID, so the local link always follows the
                        // remote side. Example: PrecoGUID "" gives PrecoID = null.
                        if (!string.IsNullOrEmpty(estabelecimento.PrecoGUID))
                        {
                            var precoGuid = Guid.Parse(estabelecimento.PrecoGUID);
                            Movimentacao.PrecoServico precoServico = new Movimentacao.PrecoServico(_context, _caminhoServidor, _guid, _token);
                            Models.Movimentacao.Preco retorno = precoServico.BuscaOuCriacaoPorGuid(objetoExiste, precoGuid);
                            if (retorno != null)
                                estabelecimentoLocal.PrecoID = retorno.ID;
                            else
                                estabelecimentoLocal.PrecoID = null;
                        }
                        else
                            estabelecimentoLocal.PrecoID = null;
                        // Same resolution as for the default price list, applied to the price list
                        // named by EncomendaPrecoGUID.
                        if (!string.IsNullOrEmpty(estabelecimento.EncomendaPrecoGUID))
                        {
                            var precoGuid = Guid.Parse(estabelecimento.EncomendaPrecoGUID);
                            Movimentacao.PrecoServico precoServico = new Movimentacao.PrecoServico(_context, _caminhoServidor, _guid, _token);
                            Models.Movimentacao.Preco retorno = precoServico.BuscaOuCriacaoPorGuid(objetoExiste, precoGuid);
                            if (retorno != null)
                                estabelecimentoLocal.EncomendaPrecoID = retorno.ID;
                            else
                                estabelecimentoLocal.EncomendaPrecoID = null;
                        }
                        else
                            estabelecimentoLocal.EncomendaPrecoID = null;
                        // Same resolution, for the price list named by ComandaPrecoGUID.
                        if (!string.IsNullOrEmpty(estabelecimento.ComandaPrecoGUID))
                        {
                            var precoGuid = Guid.Parse(estabelecimento.ComandaPrecoGUID);
                            Movimentacao.PrecoServico precoServico = new Movimentacao.PrecoServico(_context, _caminhoServidor, _guid, _token);
                            Models.Movimentacao.Preco retorno = precoServico.BuscaOuCriacaoPorGuid(objetoExiste, precoGuid);
                            if (retorno != null)
                                estabelecimentoLocal.ComandaPrecoID = retorno.ID;
                            else
                                estabelecimentoLocal.ComandaPrecoID = null;
                        }
                        else
                            estabelecimentoLocal.ComandaPrecoID = null;
                        // Same resolution, for the price list named by MesaPrecoGUID.
                        if (!string.IsNullOrEmpty(estabelecimento.MesaPrecoGUID))
                        {
                            var precoGuid = Guid.Parse(estabelecimento.MesaPrecoGUID);
                            Movimentacao.PrecoServico precoServico = new Movimentacao.PrecoServico(_context, _caminhoServidor, _guid, _token);
                            Models.Movimentacao.Preco retorno = precoServico.BuscaOuCriacaoPorGuid(objetoExiste, precoGuid);
                            if (retorno != null)
                                estabelecimentoLocal.MesaPrecoID = retorno.ID;
                            else
                                estabelecimentoLocal.MesaPrecoID = null;
                        }
                        else
                            estabelecimentoLocal.MesaPrecoID = null;
                        // The marketplace reference is resolved through MarketPlaceServico in the
                        // same way; an empty GUID or a failed lookup leaves the ID null.
                        if (!string.IsNullOrEmpty(estabelecimento.MarketPlaceIntegrarEntregaAposIntegracaoGUID))
                        {
                            var marketPlaceGuid = Guid.Parse(estabelecimento.MarketPlaceIntegrarEntregaAposIntegracaoGUID);
                            Movimentacao.MarketPlaceServico marketPlaceServico = new Movimentacao.MarketPlaceServico(_context, _caminhoServidor, _guid, _token);
                            Models.Movimentacao.MarketPlace retorno = marketPlaceServico.BuscaOuCriacaoPorGuid(objetoExiste, marketPlaceGuid);
                            if (retorno != null)
                                estabelecimentoLocal.MarketPlaceIntegrarEntregaAposIntegracaoID = retorno.ID;
                            else
                                estabelecimentoLocal.MarketPlaceIntegrarEntregaAposIntegracaoID = null;
                        }
                        else
                            estabelecimentoLocal.MarketPlaceIntegrarEntregaAposIntegracaoID = null;
                        // Copied after the reference lookups; the order does not matter because
                        // nothing in between reads it.
                        estabelecimentoLocal.ChaveAcessoValidador = estabelecimento.ChaveAcessoValidador;

                        // Authorization entries are only updated or added. Unlike the other child
                        // lists, local entries missing from the incoming list are left in place.
                        foreach (var autorizacao in estabelecimento.EstabelecimentoAutorizacaoDownload)
                        {
                            var detalhe = estabelecimentoLocal.EstabelecimentoAutorizacaoDownload.FirstOrDefault(x => x.GUID == autorizacao.GUID);
                            if (detalhe == null)
                                detalhe = new EstabelecimentoAutorizacaoDownload();
                            detalhe.GUID = autorizacao.GUID;
                            detalhe.CNPJ = autorizacao.CNPJ;
                            detalhe.CPF = autorizacao.CPF;
                            detalhe.Tipo = autorizacao.Tipo;
                            // ID 0 means the entry was created just above and still has to be
                            // attached to the establishment.
                            if (detalhe.ID == 0)
                                estabelecimentoLocal.EstabelecimentoAutorizacaoDownload.Add(detalhe);
                        }
                        // Removes local certificates whose GUID no longer comes from the API,
                        // iterating backwards for the same reason as the partner loop.
                        for (var i = estabelecimentoLocal.EstabelecimentoCertificado.Count - 1; i >= 0; i--)
                            if (estabelecimento.EstabelecimentoCertificado.All(x => x.GUID != estabelecimentoLocal.EstabelecimentoCertificado.ElementAt(i).GUID))
                                _context.EstabelecimentoCertificado.Remove(estabelecimentoLocal.EstabelecimentoCertificado.ElementAt(i));
                        // Each remaining incoming certificate overwrites its local match or
                        // becomes a new one.
                        foreach (var certificado in estabelecimento.EstabelecimentoCertificado)
                        {
                            var cert = estabelecimentoLocal.EstabelecimentoCertificado.FirstOrDefault(x => x.GUID == certificado.GUID);
                            if (cert == null)
                                cert = new EstabelecimentoCertificado();
                            cert.GUID = certificado.GUID;
                            cert.Numero = certificado.Numero;
                            // Both dates come as formatted text and are parsed with the current
                            // culture; a null string gives DateTime.MinValue.
                            cert.Emissao = Convert.ToDateTime(certificado.EmissaoFormatado);
                            cert.Vencimento = Convert.ToDateTime(certificado.VencimentoFormatado);
                            cert.Tipo = certificado.Tipo;
                            cert.Senha = certificado.Senha;
                            cert.NomeArquivo = certificado.NomeArquivo;
                            if (cert.ID == 0)
                                estabelecimentoLocal.EstabelecimentoCertificado.Add(cert);
                        }
                        // Removes local numbering configurations that the incoming establishment
                        // no longer lists.
                        for (var i = estabelecimentoLocal.EstabelecimentoConfiguracao.Count - 1; i >= 0; i--)
                            if (estabelecimento.EstabelecimentoConfiguracao.All(x => x.GUID != estabelecimentoLocal.EstabelecimentoConfiguracao.ElementAt(i).GUID))
                                _context.EstabelecimentoConfiguracao.Remove(estabelecimentoLocal.EstabelecimentoConfiguracao.ElementAt(i));
                        // Numbering configurations are merged so the local counters never move
                        // backwards; see the comparisons below.
                        foreach (var configuracao in estabelecimento.EstabelecimentoConfiguracao)
                        {
                            var configuracaoLocal = estabelecimentoLocal.EstabelecimentoConfiguracao.FirstOrDefault(x => x.GUID == configuracao.GUID);
                            if (configuracaoLocal == null)
                                configuracaoLocal = new EstabelecimentoConfiguracao();
                            configuracaoLocal.GUID = configuracao.GUID;
                            configuracaoLocal.Ambiente = configuracao.Ambiente;
                            configuracaoLocal.Modelo = configuracao.Modelo;
                            // Number only moves forward: both values are read as Int64 and the
                            // incoming one is taken only when it is larger. Example: local 120 and
                            // incoming 100 keep 120; incoming 150 gives 150. A new local entity
                            // reads as 0, so any positive incoming number is taken.
                            var numeroAtual = Convert.ToInt64(configuracao.Numero);
                            var numeroSalvo = Convert.ToInt64(configuracaoLocal.Numero);
                            if (numeroAtual > numeroSalvo)
                                configuracaoLocal.Numero = configuracao.Numero;
                            // A higher series resets the pair: series and number both come from
                            // the incoming record, even if that number is lower. Example: local
                            // series 1, number 500 and incoming series 2, number 1 become series
                            // 2, number 1. Text that isn't numeric throws FormatException.
                            var serieAtual = Convert.ToInt64(configuracao.Serie);
                            var serieSalvo = Convert.ToInt64(configuracaoLocal.Serie);
                            if (serieAtual > serieSalvo)
                            {
                                configuracaoLocal.Serie = configuracao.Serie;
                                configuracaoLocal.Numero = configuracao.Numero;
                            }
                            // Only configurations created above (ID 0) are added to the
                            // establishment's collection.
                            if (configuracaoLocal.ID == 0)
                                estabelecimentoLocal.EstabelecimentoConfiguracao.Add(configuracaoLocal);
                        }
                        // Removes local NFC-e settings whose GUID is absent from the incoming
                        // list, walking the collection backwards.
                        for (var i = estabelecimentoLocal.EstabelecimentoConfiguracaoNFCe.Count - 1; i >= 0; i--)
                            if (estabelecimento.EstabelecimentoConfiguracaoNFCe.All(x => x.GUID != estabelecimentoLocal.EstabelecimentoConfiguracaoNFCe.ElementAt(i).GUID))
                                _context.EstabelecimentoConfiguracaoNFCe.Remove(estabelecimentoLocal.EstabelecimentoConfiguracaoNFCe.ElementAt(i));
                        // Updates matching NFC-e settings or creates them; every field is replaced
                        // wholesale, with no merge rule like the one used for numbering.
                        foreach (var configuracaoNFCe in estabelecimento.EstabelecimentoConfiguracaoNFCe)
                        {
                            var configuracaoNFCeLocal = estabelecimentoLocal.EstabelecimentoConfiguracaoNFCe.FirstOrDefault(x => x.GUID == configuracaoNFCe.GUID);
                            if (configuracaoNFCeLocal == null)
                                configuracaoNFCeLocal = new EstabelecimentoConfiguracaoNFCe();
                            configuracaoNFCeLocal.GUID = configuracaoNFCe.GUID;
                            configuracaoNFCeLocal.CSC = configuracaoNFCe.CSC;
                            configuracaoNFCeLocal.CSCId = configuracaoNFCe.CSCId;
                            configuracaoNFCeLocal.Ativo = configuracaoNFCe.Ativo;
                            configuracaoNFCeLocal.Ambiente = configuracaoNFCe.Ambiente;
                            if (configuracaoNFCeLocal.ID == 0)
                                estabelecimentoLocal.EstabelecimentoConfiguracaoNFCe.Add(configuracaoNFCeLocal);
                        }
                        // Removes local contacts missing from the incoming list, iterating
                        // backwards.
                        for (var i = estabelecimentoLocal.EstabelecimentoContato.Count - 1; i >= 0; i--)
                            if (estabelecimento.EstabelecimentoContato.All(x => x.GUID != estabelecimentoLocal.EstabelecimentoContato.ElementAt(i).GUID))
                                _context.EstabelecimentoContato.Remove(estabelecimentoLocal.EstabelecimentoContato.ElementAt(i));
                        // Contacts are updated or created by GUID; the Principal flag is copied as
                        // it is, with no check on how many contacts carry it.
                        foreach (var contato in estabelecimento.EstabelecimentoContato)
                        {
                            var contatoLocal = estabelecimentoLocal.EstabelecimentoContato.FirstOrDefault(x => x.GUID == contato.GUID);
                            if (contatoLocal == null)
                                contatoLocal = new EstabelecimentoContato();
                            contatoLocal.GUID = contato.GUID;
                            contatoLocal.Nome = contato.Nome;
                            contatoLocal.Principal = contato.Principal;
                            contatoLocal.Telefone = contato.Telefone;
                            if (contatoLocal.ID == 0)
                                estabelecimentoLocal.EstabelecimentoContato.Add(contatoLocal);
                        }
                        // Removes local e-mail entries missing from the incoming list, iterating
                        // backwards.
                        for (var i = estabelecimentoLocal.EstabelecimentoEmail.Count - 1; i >= 0; i--)
                            if (estabelecimento.EstabelecimentoEmail.All(x => x.GUID != estabelecimentoLocal.EstabelecimentoEmail.ElementAt(i).GUID))
                                _context.EstabelecimentoEmail.Remove(estabelecimentoLocal.EstabelecimentoEmail.ElementAt(i));
                        // E-mail entries are updated or created by GUID in the same way as
                        // contacts.
                        foreach (var email in estabelecimento.EstabelecimentoEmail)
                        {
                            var emailLocal = estabelecimentoLocal.EstabelecimentoEmail.FirstOrDefault(x => x.GUID == email.GUID);
                            if (emailLocal == null)
                                emailLocal = new EstabelecimentoEmail();
                            emailLocal.GUID = email.GUID;
                            emailLocal.Nome = email.Nome;
                            emailLocal.Principal = email.Principal;
                            emailLocal.Email = email.Email;
                            if (emailLocal.ID == 0)
                                estabelecimentoLocal.EstabelecimentoEmail.Add(emailLocal);
                        }
                        // Removes local NFS-e settings whose GUID the incoming establishment no
                        // longer carries.
                        for (var i = estabelecimentoLocal.EstabelecimentoConfiguracaoNFSeNotas.Count - 1; i >= 0; i--)
                            if (estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.All(x => x.GUID != estabelecimentoLocal.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i).GUID))
                                _context.EstabelecimentoConfiguracaoNFSeNotas.Remove(estabelecimentoLocal.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i));
                        // Loops over a ToList copy of the incoming collection. Unlike the
                        // numbering configurations, RPSNumero and RPSSerie are overwritten
                        // directly, even when the local value is higher.
                        foreach (var configuracaoNFSe in estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.ToList())
                        {
                            var configuracaoNFSeLocal = estabelecimentoLocal.EstabelecimentoConfiguracaoNFSeNotas.FirstOrDefault(x => x.GUID == configuracaoNFSe.GUID);
                            if (configuracaoNFSeLocal == null)
                                configuracaoNFSeLocal = new EstabelecimentoConfiguracaoNFSeNotas();
                            configuracaoNFSeLocal.GUID = configuracaoNFSe.GUID;
                            configuracaoNFSeLocal.Ambiente = configuracaoNFSe.Ambiente;
                            configuracaoNFSeLocal.Lote = configuracaoNFSe.Lote;
                            configuracaoNFSeLocal.Modelo = configuracaoNFSe.Modelo;
                            configuracaoNFSeLocal.RPSNumero = configuracaoNFSe.RPSNumero;
                            configuracaoNFSeLocal.RPSSerie = configuracaoNFSe.RPSSerie;
                            if (configuracaoNFSeLocal.ID == 0)
                                estabelecimentoLocal.EstabelecimentoConfiguracaoNFSeNotas.Add(configuracaoNFSeLocal);
                        }
                        // A new establishment joins the company's collection only after all its
                        // children are attached, so the whole group is inserted together on Save.
                        if (estabelecimentoLocal.ID == 0)
                            objetoExiste.Estabelecimento.Add(estabelecimentoLocal);
                    }
                    // GUID and Inclusao are set only when the company is created, so later syncs
                    // never change a stored company's identity or creation date.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.GUID = obj.GUID;
                        objetoExiste.Inclusao = Convert.ToDateTime(obj.InclusaoFormatado);
                        _context.Empresa.Add(objetoExiste);
                    }
                    // Saves once per company, writing the company, its partners, establishments,
                    // child rows and any rows the helper services created.
                    _context.Save();
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Validation failures are rethrown as a plain Exception that carries only the
                // outer message, prefixed with "Empresa :".
                throw new Exception($"Empresa :{ex.Message}");
            }
            catch (DbUpdateException ex)
            {
                // Database update failures are rethrown the same way, keeping only the outer
                // message.
                throw new Exception($"Empresa :{ex.Message}");
            }
            catch (Exception ex)
            {
                // Every other failure, including the one raised when the API call fails, has its
                // message built by InnerException.Exception with false before the prefix is added.
                throw new Exception($"Empresa: {InnerException.Exception(ex, false)}");
            }
        }

        /// <summary>
        /// Returns the establishment with the given GUID, running a full company sync first when it
        /// isn't stored. Returns null if the GUID is still missing after the sync. This also saves
        /// every company it processes.
        /// </summary>
        public Estabelecimento BuscaOuCriacaoEstabelecimentoPorGuid(Empresa empresa, Guid guid)
        {
            var objExiste = _context.Estabelecimento.FirstOrDefault(x => x.GUID == guid);
            if (objExiste != null)
                return objExiste;
            // An empty list makes Sincroniza download and save every company before the second
            // lookup; errors from that sync reach the caller unchanged.
            Sincroniza(new List<Empresa>());
            return _context.Estabelecimento.FirstOrDefault(x => x.GUID == guid);
        }

        /// <summary>
        /// Sets the Monitoramento flag on the first company the query returns and saves it right
        /// away. With no company stored, it does nothing.
        /// </summary>
        public void Monitoramento()
        {
            try
            {
                // FirstOrDefault has no ordering, so which row is flagged depends on the
                // database's return order when several companies exist.
                var empresa = _context.Empresa.FirstOrDefault();
                if(empresa != null)
                {
                    empresa.Monitoramento = true;
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Errors are rethrown with a "Monitoramento:" prefix, with the message built by
                // InnerException.Exception in the same way as in Sincroniza.
                throw new Exception($"Monitoramento: {InnerException.Exception(ex, false)}");
            }
        }
    }
}
