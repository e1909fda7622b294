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
    /// Imports companies and their branches from the service into the local context. Records are
    /// matched by GUID.
    /// </summary>
    public class EmpresaServico : BaseServico
    {
        public EmpresaServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public EmpresaServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Empties the incoming list's companies into the local database, one save per company. A
        /// non-empty list is used as given. An empty list makes it fetch every company from the
        /// service first. A null list throws before anything is fetched.
        /// </summary>
        public void Sincroniza(List<Empresa> retornoObjetos)
        {
            try
            {
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult retorno = ObterDados($"/api/SincronizaEmpresa/GetTodos?guid=");
                    if (retorno.Success)
                    {
                        retornoObjetos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Empresa>>(retorno.Message);
                    }
                    else
                        throw new Exception(retorno.Message);
                }
                foreach (var obj in retornoObjetos)
                {
                    // The GUID goes through its string form, so a value that is not a valid GUID
                    // throws a FormatException here and aborts the batch.
                    var guid = Guid.Parse(obj.GUID.ToString());
                    // Branches are included so the match by GUID below runs against what is
                    // already stored for this company.
                    var objetoExiste = _context.Empresa.Include(i => i.Estabelecimento).FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                        objetoExiste = new Empresa();
                    // Convert.ToDateTime parses with the current culture, so the formatted text
                    // must match the machine's date format. A null string yields DateTime.MinValue
                    // instead of throwing.
                    objetoExiste.Edicao = Convert.ToDateTime(obj.EdicaoFormatado);
                    objetoExiste.Codigo = obj.Codigo;
                    objetoExiste.CNPJBase = obj.CNPJBase;
                    objetoExiste.Nome = obj.Nome;
                    objetoExiste.Logo = obj.Logo;
                    objetoExiste.Ativo = obj.Ativo;
                    objetoExiste.RazaoSocial = obj.RazaoSocial;
                    objetoExiste.MultiEmpresa = obj.MultiEmpresa;
                    // Deletes local partners whose GUID the service no longer sends. The loop
                    // walks backwards so that removing an item does not shift the items still to
                    // be visited. ElementAt(i) therefore stays valid if the removal also shrinks
                    // the navigation collection.
                    for (var i = objetoExiste.EmpresaSocio.Count - 1; i >= 0; i--)
                        if (obj.EmpresaSocio.All(x => x.GUID != objetoExiste.EmpresaSocio.ElementAt(i).GUID))
                            _context.EmpresaSocio.Remove(objetoExiste.EmpresaSocio.ElementAt(i));
                    foreach (var socio in obj.EmpresaSocio)
                    {
                        var empresaSocio = objetoExiste.EmpresaSocio.FirstOrDefault(x => x.GUID == socio.GUID);
                        if (empresaSocio == null)
                            empresaSocio = new EmpresaSocio();
                        empresaSocio.GUID = socio.GUID;
                        empresaSocio.Percentual = socio.Percentual;
                        if (!string.IsNullOrEmpty(socio.PessoaGUID))
                        {
                            var pessoaGuid = Guid.Parse(socio.PessoaGUID);
                            // The helper services get this same context, so the people, prices and
                            // marketplaces they look up or create are saved by the Save call
                            // below, together with the company.
                            Cadastro.ParticipanteServico participanteServico = new Cadastro.ParticipanteServico(_context, _caminhoServidor, _guid, _token);
                            Pessoa pessoa = participanteServico.BuscaOuCriacaoPorGuid(objetoExiste, pessoaGuid);
                            if (pessoa != null)
                            {
                                empresaSocio.PessoaID = pessoa.ID;
                                // An ID of 0 means the partner has not been persisted yet. Only
                                // such partners are attached here, because existing ones are
                                // already tracked through the collection. A new partner whose
                                // person cannot be resolved is never attached.
                                if (empresaSocio.ID == 0)
                                    objetoExiste.EmpresaSocio.Add(empresaSocio);
                            }
                        }
                    }
                    foreach (var estabelecimento in obj.Estabelecimento)
                    {
                        Estabelecimento empresa = objetoExiste != null ? objetoExiste.Estabelecimento.FirstOrDefault(x => x.GUID == estabelecimento.GUID) : new Estabelecimento();
                        if (empresa == null)
                            empresa = new Estabelecimento();
                        empresa.GUID = estabelecimento.GUID;
                        empresa.Nome = estabelecimento.Nome;
                        empresa.RazaoSocial = estabelecimento.RazaoSocial;
                        empresa.CEP = estabelecimento.CEP;
                        empresa.Bairro = estabelecimento.Bairro;
                        empresa.CNAE = estabelecimento.CNAE;
                        empresa.CNPJ = estabelecimento.CNPJ;
                        empresa.Codigo = estabelecimento.Codigo;
                        empresa.Complemento = estabelecimento.Complemento;
                        empresa.Contabilista = estabelecimento.Contabilista;
                        // Nullable flags from the service default to false when absent. The same
                        // applies to the other "?? false" lines below.
                        empresa.ContabilistaPortal = estabelecimento.ContabilistaPortal ?? false;
                        empresa.DanfeTipo = estabelecimento.DanfeTipo;
                        empresa.Exigibilidade = estabelecimento.Exigibilidade;
                        empresa.FormaEmissao = estabelecimento.FormaEmissao;
                        empresa.FraseSecreta = estabelecimento.FraseSecreta;
                        empresa.IE = estabelecimento.IE;
                        empresa.IM = estabelecimento.IM;
                        empresa.IncentivadorCultural = estabelecimento.IncentivadorCultural ?? false;
                        // An empty or missing start date is stored as null rather than being
                        // parsed.
                        empresa.InicioAtividade = string.IsNullOrEmpty(estabelecimento.InicioAtividadeFormatado) ? (DateTime?)null : Convert.ToDateTime(estabelecimento.InicioAtividadeFormatado);
                        empresa.LogoPrefeitura = estabelecimento.LogoPrefeitura;
                        empresa.Logradouro = estabelecimento.Logradouro;
                        empresa.Matriz = estabelecimento.Matriz;
                        empresa.MunicipioID = estabelecimento.MunicipioID;
                        empresa.NIRE = estabelecimento.NIRE;
                        empresa.NaturezaOperacao = estabelecimento.NaturezaOperacao;
                        empresa.Numero = estabelecimento.Numero;
                        empresa.Prefeitura = estabelecimento.Prefeitura;
                        empresa.Regime = estabelecimento.Regime;
                        empresa.RegimeEspecial = estabelecimento.RegimeEspecial;
                        empresa.SenhaWeb = estabelecimento.SenhaWeb;
                        empresa.SituacaoTributaria = estabelecimento.SituacaoTributaria;
                        empresa.UsuarioWeb = estabelecimento.UsuarioWeb;
                        empresa.WebService = estabelecimento.WebService;
                        empresa.WebServiceAguardar = estabelecimento.WebServiceAguardar;
                        empresa.WebServiceAjustarAut = estabelecimento.WebServiceAjustarAut ?? false;
                        empresa.WebServiceAmbiente = estabelecimento.WebServiceAmbiente;
                        empresa.WebServiceAmbiente = estabelecimento.WebServiceAmbiente;
                        empresa.WebServiceIntervalo = estabelecimento.WebServiceIntervalo;
                        empresa.WebServiceSalvarSOAP = estabelecimento.WebServiceSalvarSOAP;
                        empresa.WebServiceTentativas = estabelecimento.WebServiceTentativas;
                        empresa.WebServiceUF = estabelecimento.WebServiceUF;
                        empresa.WebServiceVisualizar = estabelecimento.WebServiceVisualizar ?? false;
                        empresa.PedirVendedor = estabelecimento.PedirVendedor ?? false;
                        empresa.PedirSenhaVendedor = estabelecimento.PedirSenhaVendedor ?? false;
                        empresa.PosConferencia = estabelecimento.PosConferencia ?? false;
                        empresa.ImpressaoTipo = estabelecimento.ImpressaoTipo;
                        empresa.ImpressaoTempo = estabelecimento.ImpressaoTempo;
                        empresa.ImpressaoModalidadeBalcao = estabelecimento.ImpressaoModalidadeBalcao;
                        empresa.ImpressaoModalidadeComanda = estabelecimento.ImpressaoModalidadeComanda;
                        empresa.ImpressaoModalidadeEncomenda = estabelecimento.ImpressaoModalidadeEncomenda;
                        empresa.ImpressaoModalidadeMesa = estabelecimento.ImpressaoModalidadeMesa;
                        empresa.TEF = estabelecimento.TEF;
                        empresa.TEFOperadora = estabelecimento.TEFOperadora;
                        empresa.TEFRegistro = estabelecimento.TEFRegistro;
                        empresa.CobraTaxaServico = estabelecimento.CobraTaxaServico;
                        empresa.PermitirSangriaComValorNegativo = estabelecimento.PermitirSangriaComValorNegativo;
                        empresa.VendaMostrarCampoObservacao = estabelecimento.VendaMostrarCampoObservacao ?? false;
                        empresa.VendaEscolherUnidadeMedida = estabelecimento.VendaEscolherUnidadeMedida ?? false;
                        empresa.BloquearAposConferencia = estabelecimento.BloquearAposConferencia ?? false;
                        empresa.ConferenciaEnderecoSeparado = estabelecimento.ConferenciaEnderecoSeparado ?? false;
                        empresa.AcompanharProducao = estabelecimento.AcompanharProducao;
                        empresa.AcompanharProducaoImprimirMesmoComAcompanhamento = estabelecimento.AcompanharProducaoImprimirMesmoComAcompanhamento;
                        // Defaults to 0 when the service sends no value.
                        empresa.AcompanharProducaoPor = estabelecimento.AcompanharProducaoPor ?? 0;
                        empresa.AcompanharProducaoSenha = estabelecimento.AcompanharProducaoSenha;
                        empresa.PosicaoCaixaVendaPorFormaPagamento = estabelecimento.PosicaoCaixaVendaPorFormaPagamento;
                        empresa.PosicaoCaixaVendaPorProduto = estabelecimento.PosicaoCaixaVendaPorProduto;
                        empresa.PosicaoCaixaVendaPorEntregador = estabelecimento.PosicaoCaixaVendaPorEntregador;
                        empresa.PosicaoCaixaVendaPorVendedor = estabelecimento.PosicaoCaixaVendaPorVendedor;
                        empresa.PosicaoCaixaVendaPorCategoria = estabelecimento.PosicaoCaixaVendaPorCategoria;
                        empresa.PosicaoCaixaAdiantamentoOutroCaixaDetalhe = estabelecimento.PosicaoCaixaAdiantamentoOutroCaixaDetalhe;
                        empresa.PosicaoCaixaVendaDatalhadaPorFormaPagamento = estabelecimento.PosicaoCaixaVendaDatalhadaPorFormaPagamento ?? false;
                        empresa.ImpressaoMensagemRodape = estabelecimento.ImpressaoMensagemRodape;
                        empresa.CardapioDigital = estabelecimento.CardapioDigital;
                        empresa.CardapioDigitalTerceiro = estabelecimento.CardapioDigitalTerceiro;
                        empresa.CardapioDigitalExibirImagemDetalheProduto = estabelecimento.CardapioDigitalExibirImagemDetalheProduto;
                        empresa.CardapioDigitalExibirImagemProduto = estabelecimento.CardapioDigitalExibirImagemProduto;
                        empresa.CardapioDigitalModelo = estabelecimento.CardapioDigitalModelo;
                        empresa.CardapioDigitalTipo = estabelecimento.CardapioDigitalTipo;
                        empresa.PedirLocalizacaoComanda = estabelecimento.PedirLocalizacaoComanda;
                        empresa.PedirLocalizacaoMesa = estabelecimento.PedirLocalizacaoMesa;
                        empresa.ConferenciaApenasItensPrincipais = estabelecimento.ConferenciaApenasItensPrincipais;
                        empresa.ConferenciaNaoImprimirObservacao = estabelecimento.ConferenciaNaoImprimirObservacao;
                        empresa.ConferenciaUmaLinhaPorProduto = estabelecimento.ConferenciaUmaLinhaPorProduto;
                        empresa.ContaReceberNaoDeixarExcluirVinculadaVenda = estabelecimento.ContaReceberNaoDeixarExcluirVinculadaVenda;
                        empresa.BloquearDesconto = estabelecimento.BloquearDesconto;
                        empresa.BloquearDescontoPercentual = estabelecimento.BloquearDescontoPercentual;
                        empresa.MovimentoCalcularImpostos = estabelecimento.MovimentoCalcularImpostos;
                        empresa.VendaWebSelecionarSetor = estabelecimento.VendaWebSelecionarSetor;
                        empresa.ReservarEncomendaEmAberto = estabelecimento.ReservarEncomendaEmAberto;
                        empresa.UtilizarRegraDesconto = estabelecimento.UtilizarRegraDesconto;
                        empresa.MesaObrigarInformarQtdePessoas = estabelecimento.MesaObrigarInformarQtdePessoas;
                        empresa.MesaObrigarInformarQtdePessoasPorInformacoes = estabelecimento.MesaObrigarInformarQtdePessoasPorInformacoes;
                        empresa.VendaAbrirTelaCheque = estabelecimento.VendaAbrirTelaCheque;
                        empresa.VendaAbrirTelaCartao = estabelecimento.VendaAbrirTelaCartao;
                        // An empty GUID, or one the price service cannot resolve, clears the link.
                        // The local value then always follows the service and never keeps a stale
                        // price.
                        if (!string.IsNullOrEmpty(estabelecimento.PrecoGUID))
                        {
                            var precoGuid = Guid.Parse(estabelecimento.PrecoGUID);
                            Movimentacao.PrecoServico precoServico = new Movimentacao.PrecoServico(_context, _caminhoServidor, _guid, _token);
                            // The company passed here may still be unsaved, with ID 0, on the
                            // first sync of a new company.
                            Models.Movimentacao.Preco retorno = precoServico.BuscaOuCriacaoPorGuid(objetoExiste, precoGuid);
                            if (retorno != null)
                                empresa.PrecoID = retorno.ID;
                            else
                                empresa.PrecoID = null;
                        }
                        else
                            empresa.PrecoID = null;
                        if (!string.IsNullOrEmpty(estabelecimento.EncomendaPrecoGUID))
                        {
                            var precoGuid = Guid.Parse(estabelecimento.EncomendaPrecoGUID);
                            Movimentacao.PrecoServico precoServico = new Movimentacao.PrecoServico(_context, _caminhoServidor, _guid, _token);
                            Models.Movimentacao.Preco retorno = precoServico.BuscaOuCriacaoPorGuid(objetoExiste, precoGuid);
                            if (retorno != null)
                                empresa.EncomendaPrecoID = retorno.ID;
                            else
                                empresa.EncomendaPrecoID = null;
                        }
                        else
                            empresa.EncomendaPrecoID = null;
                        if (!string.IsNullOrEmpty(estabelecimento.ComandaPrecoGUID))
                        {
                            var precoGuid = Guid.Parse(estabelecimento.ComandaPrecoGUID);
                            Movimentacao.PrecoServico precoServico = new Movimentacao.PrecoServico(_context, _caminhoServidor, _guid, _token);
                            Models.Movimentacao.Preco retorno = precoServico.BuscaOuCriacaoPorGuid(objetoExiste, precoGuid);
                            if (retorno != null)
                                empresa.ComandaPrecoID = retorno.ID;
                            else
                                empresa.ComandaPrecoID = null;
                        }
                        else
                            empresa.ComandaPrecoID = null;
                        if (!string.IsNullOrEmpty(estabelecimento.MesaPrecoGUID))
                        {
                            var precoGuid = Guid.Parse(estabelecimento.MesaPrecoGUID);
                            Movimentacao.PrecoServico precoServico = new Movimentacao.PrecoServico(_context, _caminhoServidor, _guid, _token);
                            Models.Movimentacao.Preco retorno = precoServico.BuscaOuCriacaoPorGuid(objetoExiste, precoGuid);
                            if (retorno != null)
                                empresa.MesaPrecoID = retorno.ID;
                            else
                                empresa.MesaPrecoID = null;
                        }
                        else
                            empresa.MesaPrecoID = null;
                        // Follows the same rule as the price links: no GUID or no match leaves the
                        // marketplace link null.
                        if (!string.IsNullOrEmpty(estabelecimento.MarketPlaceIntegrarEntregaAposIntegracaoGUID))
                        {
                            var marketPlaceGuid = Guid.Parse(estabelecimento.MarketPlaceIntegrarEntregaAposIntegracaoGUID);
                            Movimentacao.MarketPlaceServico marketPlaceServico = new Movimentacao.MarketPlaceServico(_context, _caminhoServidor, _guid, _token);
                            Models.Movimentacao.MarketPlace retorno = marketPlaceServico.BuscaOuCriacaoPorGuid(objetoExiste, marketPlaceGuid);
                            if (retorno != null)
                                empresa.MarketPlaceIntegrarEntregaAposIntegracaoID = retorno.ID;
                            else
                                empresa.MarketPlaceIntegrarEntregaAposIntegracaoID = null;
                        }
                        else
                            empresa.MarketPlaceIntegrarEntregaAposIntegracaoID = null;
                        empresa.ChaveAcessoValidador = estabelecimento.ChaveAcessoValidador;

                        foreach (var autorizacao in estabelecimento.EstabelecimentoAutorizacaoDownload)
                        {
                            var detalhe = empresa.EstabelecimentoAutorizacaoDownload.FirstOrDefault(x => x.GUID == autorizacao.GUID);
                            if (detalhe == null)
                                detalhe = new EstabelecimentoAutorizacaoDownload();
                            detalhe.GUID = autorizacao.GUID;
                            detalhe.CNPJ = autorizacao.CNPJ;
                            detalhe.CPF = autorizacao.CPF;
                            detalhe.Tipo = autorizacao.Tipo;
                            if (detalhe.ID == 0)
                                empresa.EstabelecimentoAutorizacaoDownload.Add(detalhe);
                        }
                        // Same reconciliation as for partners: certificates absent from the
                        // incoming list are deleted, and the loop runs backwards for the same
                        // reason.
                        for (var i = empresa.EstabelecimentoCertificado.Count - 1; i >= 0; i--)
                            if (estabelecimento.EstabelecimentoCertificado.All(x => x.GUID != empresa.EstabelecimentoCertificado.ElementAt(i).GUID))
                                _context.EstabelecimentoCertificado.Remove(empresa.EstabelecimentoCertificado.ElementAt(i));
                        foreach (var certificado in estabelecimento.EstabelecimentoCertificado)
                        {
                            var cert = empresa.EstabelecimentoCertificado.FirstOrDefault(x => x.GUID == certificado.GUID);
                            if (cert == null)
                                cert = new EstabelecimentoCertificado();
                            cert.GUID = certificado.GUID;
                            cert.Numero = certificado.Numero;
                            // A null date string becomes DateTime.MinValue; other text is parsed
                            // with the current culture.
                            cert.Emissao = Convert.ToDateTime(certificado.EmissaoFormatado);
                            cert.Vencimento = Convert.ToDateTime(certificado.VencimentoFormatado);
                            cert.Tipo = certificado.Tipo;
                            cert.Senha = certificado.Senha;
                            cert.NomeArquivo = certificado.NomeArquivo;
                            if (cert.ID == 0)
                                empresa.EstabelecimentoCertificado.Add(cert);
                        }
                        for (var i = empresa.EstabelecimentoConfiguracao.Count - 1; i >= 0; i--)
                            if (estabelecimento.EstabelecimentoConfiguracao.All(x => x.GUID != empresa.EstabelecimentoConfiguracao.ElementAt(i).GUID))
                                _context.EstabelecimentoConfiguracao.Remove(empresa.EstabelecimentoConfiguracao.ElementAt(i));
                        foreach (var configuracao in estabelecimento.EstabelecimentoConfiguracao)
                        {
                            var configuracaoLocal = empresa.EstabelecimentoConfiguracao.FirstOrDefault(x => x.GUID == configuracao.GUID);
                            if (configuracaoLocal == null)
                                configuracaoLocal = new EstabelecimentoConfiguracao();
                            configuracaoLocal.GUID = configuracao.GUID;
                            configuracaoLocal.Ambiente = configuracao.Ambiente;
                            configuracaoLocal.Modelo = configuracao.Modelo;
                            // Numbering only ever moves forward. An incoming number that is not
                            // higher than the saved one is ignored. A null converts to 0, so a new
                            // record takes any incoming value. Text that is not numeric throws a
                            // FormatException and aborts the whole sync.
                            var numeroAtual = Convert.ToInt64(configuracao.Numero);
                            var numeroSalvo = Convert.ToInt64(configuracaoLocal.Numero);
                            if (numeroAtual > numeroSalvo)
                                configuracaoLocal.Numero = configuracao.Numero;
                            // A higher series replaces both series and number, even when the
                            // incoming number is lower. For example, saved series 1 / number 500
                            // and incoming series 2 / number 1 gives series 2 / number 1. Incoming
                            // series 1 / number 300 against saved series 1 / number 500 keeps 500.
                            // Keep this block after the number check so a series change has the
                            // final say on the number.
                            var serieAtual = Convert.ToInt64(configuracao.Serie);
                            var serieSalvo = Convert.ToInt64(configuracaoLocal.Serie);
                            if (serieAtual > serieSalvo)
                            {
                                configuracaoLocal.Serie = configuracao.Serie;
                                configuracaoLocal.Numero = configuracao.Numero;
                            }
                            if (configuracaoLocal.ID == 0)
                                empresa.EstabelecimentoConfiguracao.Add(configuracaoLocal);
                        }
                        for (var i = empresa.EstabelecimentoConfiguracaoNFCe.Count - 1; i >= 0; i--)
                            if (estabelecimento.EstabelecimentoConfiguracaoNFCe.All(x => x.GUID != empresa.EstabelecimentoConfiguracaoNFCe.ElementAt(i).GUID))
                                _context.EstabelecimentoConfiguracaoNFCe.Remove(empresa.EstabelecimentoConfiguracaoNFCe.ElementAt(i));
                        foreach (var configuracaoNFCe in estabelecimento.EstabelecimentoConfiguracaoNFCe)
                        {
                            var configuracaoNFCeLocal = empresa.EstabelecimentoConfiguracaoNFCe.FirstOrDefault(x => x.GUID == configuracaoNFCe.GUID);
                            if (configuracaoNFCeLocal == null)
                                configuracaoNFCeLocal = new EstabelecimentoConfiguracaoNFCe();
                            configuracaoNFCeLocal.GUID = configuracaoNFCe.GUID;
                            configuracaoNFCeLocal.CSC = configuracaoNFCe.CSC;
                            configuracaoNFCeLocal.CSCId = configuracaoNFCe.CSCId;
                            configuracaoNFCeLocal.Ativo = configuracaoNFCe.Ativo;
                            configuracaoNFCeLocal.Ambiente = configuracaoNFCe.Ambiente;
                            if (configuracaoNFCeLocal.ID == 0)
                                empresa.EstabelecimentoConfiguracaoNFCe.Add(configuracaoNFCeLocal);
                        }
                        for (var i = empresa.EstabelecimentoContato.Count - 1; i >= 0; i--)
                            if (estabelecimento.EstabelecimentoContato.All(x => x.GUID != empresa.EstabelecimentoContato.ElementAt(i).GUID))
                                _context.EstabelecimentoContato.Remove(empresa.EstabelecimentoContato.ElementAt(i));
                        foreach (var contato in estabelecimento.EstabelecimentoContato)
                        {
                            var contatoLocal = empresa.EstabelecimentoContato.FirstOrDefault(x => x.GUID == contato.GUID);
                            if (contatoLocal == null)
                                contatoLocal = new EstabelecimentoContato();
                            contatoLocal.GUID = contato.GUID;
                            contatoLocal.Nome = contato.Nome;
                            contatoLocal.Principal = contato.Principal;
                            contatoLocal.Telefone = contato.Telefone;
                            if (contatoLocal.ID == 0)
                                empresa.EstabelecimentoContato.Add(contatoLocal);
                        }
                        for (var i = empresa.EstabelecimentoEmail.Count - 1; i >= 0; i--)
                            if (estabelecimento.EstabelecimentoEmail.All(x => x.GUID != empresa.EstabelecimentoEmail.ElementAt(i).GUID))
                                _context.EstabelecimentoEmail.Remove(empresa.EstabelecimentoEmail.ElementAt(i));
                        foreach (var email in estabelecimento.EstabelecimentoEmail)
                        {
                            var emailLocal = empresa.EstabelecimentoEmail.FirstOrDefault(x => x.GUID == email.GUID);
                            if (emailLocal == null)
                                emailLocal = new EstabelecimentoEmail();
                            emailLocal.GUID = email.GUID;
                            emailLocal.Nome = email.Nome;
                            emailLocal.Principal = email.Principal;
                            emailLocal.Email = email.Email;
                            if (emailLocal.ID == 0)
                                empresa.EstabelecimentoEmail.Add(emailLocal);
                        }
                        for (var i = empresa.EstabelecimentoConfiguracaoNFSeNotas.Count - 1; i >= 0; i--)
                            if (estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.All(x => x.GUID != empresa.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i).GUID))
                                _context.EstabelecimentoConfiguracaoNFSeNotas.Remove(empresa.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i));
                        // Iterates over a snapshot of the incoming list.
                        foreach (var configuracaoNFSe in estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.ToList())
                        {
                            var configuracaoNFSeLocal = empresa.EstabelecimentoConfiguracaoNFSeNotas.FirstOrDefault(x => x.GUID == configuracaoNFSe.GUID);
                            if (configuracaoNFSeLocal == null)
                                configuracaoNFSeLocal = new EstabelecimentoConfiguracaoNFSeNotas();
                            configuracaoNFSeLocal.GUID = configuracaoNFSe.GUID;
                            configuracaoNFSeLocal.Ambiente = configuracaoNFSe.Ambiente;
                            configuracaoNFSeLocal.Lote = configuracaoNFSe.Lote;
                            configuracaoNFSeLocal.Modelo = configuracaoNFSe.Modelo;
                            configuracaoNFSeLocal.RPSNumero = configuracaoNFSe.RPSNumero;
                            configuracaoNFSeLocal.RPSSerie = configuracaoNFSe.RPSSerie;
                            if (configuracaoNFSeLocal.ID == 0)
                                empresa.EstabelecimentoConfiguracaoNFSeNotas.Add(configuracaoNFSeLocal);
                        }
                        // A new branch is attached to the company only after all of its child
                        // collections have been filled, so everything is inserted in one save.
                        if (empresa.ID == 0)
                            objetoExiste.Estabelecimento.Add(empresa);
                    }
                    // The GUID and the inclusion date are set only when the company is created.
                    // Existing companies keep their original values.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.GUID = obj.GUID;
                        objetoExiste.Inclusao = Convert.ToDateTime(obj.InclusaoFormatado);
                        _context.Empresa.Add(objetoExiste);
                    }
                    // Saves after each company, so companies processed before a failure stay
                    // committed. The company that fails and those after it are not saved.
                    _context.Save();
                }
            }
            catch (DbEntityValidationException ex)
            {
                throw new Exception($"Empresa :{ex.Message}");
            }
            catch (DbUpdateException ex)
            {
                throw new Exception($"Empresa :{ex.Message}");
            }
            catch (Exception ex)
            {
                throw new Exception($"Empresa: {InnerException.Exception(ex, false)}");
            }
        }

        /// <summary>
        /// Returns the branch with this GUID. If it is not stored locally, a full sync of all
        /// companies runs and the lookup is repeated. The result is null if the service does not
        /// know the branch either.
        /// </summary>
        public Estabelecimento BuscaOuCriacaoEstabelecimentoPorGuid(Empresa empresa, Guid guid)
        {
            var objExiste = _context.Estabelecimento.FirstOrDefault(x => x.GUID == guid);
            if (objExiste != null)
                return objExiste;
            // The empty list forces the complete download from the service.
            Sincroniza(new List<Empresa>());
            return _context.Estabelecimento.FirstOrDefault(x => x.GUID == guid);
        }

        /// <summary>
        /// Sets the monitoring flag on a single company and saves it.
        /// </summary>
        public void Monitoramento()
        {
            try
            {
                // FirstOrDefault without an ordering takes whichever row the database returns
                // first. With no company stored, nothing changes and nothing is saved.
                var empresa = _context.Empresa.FirstOrDefault();
                if(empresa != null)
                {
                    empresa.Monitoramento = true;
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Monitoramento: {InnerException.Exception(ex, false)}");
            }
        }
    }
}
