/*
 * Imports marketplace records from the cloud service into the local EntitiesContext, matching them
 * by GUID and overwriting every mapped field with the cloud values. Sincroniza works on the list
 * it is handed or, when that list is empty, downloads the full list through ObterDados.
 * BuscaOuCriacaoPorGuid checks the local set first and, only on a miss, fetches the single record,
 * passes it to Sincroniza and queries again. Linked branch and payment-method records are resolved
 * through EmpresaServico and FormaPagamentoServico, built on the same context, server path, guid
 * and token, so they can be fetched and inserted during the same pass.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Financeiro;
using Models.Movimentacao;
using Newtonsoft.Json;
using RestSharp;
using ServiceImport.Configuracao;
using ServiceImport.Financeiro;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    public class MarketPlaceServico : BaseServico
    {
        public MarketPlaceServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public MarketPlaceServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        /// <summary>
        /// The list parameter is also a mode switch: an empty list downloads and processes every
        /// record from GetTodos, while a non-empty one limits the work to those records. Any
        /// exception, including the download failure thrown below, is rethrown with a "MarketPlace:
        /// " prefix.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<MarketPlace> retornoObjetos)
        {
            try
            {
                if (!retornoObjetos.Any())
                {


                    GenericSimpleResult resultado = ObterDados("/api/SincronizaMarketPlace/GetTodos?guid=");
                    if (resultado.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<MarketPlace>>(resultado.Message);
                    }
                    else
                    {
                        throw new Exception(resultado.Message);
                    }
                }
                foreach (MarketPlace objeto in retornoObjetos)
                {
                    // The GUID is turned into text and parsed back, so a value that is not a valid
                    // GUID throws and stops the whole batch through the catch.
                    Guid guidObjeto = Guid.Parse(objeto.GUID.ToString());
                    var objetoExiste = _context.MarketPlace.FirstOrDefault(x => x.GUID == guidObjeto);
                    // A record with no local match starts as a new entity whose ID is 0, and the
                    // ID check further down uses that to choose between insert and update.
                    if (objetoExiste == null)
                    {
                        objetoExiste = new MarketPlace();
                    }
                    //Sobreescreve dados só via nuvem aqui nesse Sincroniza

                    objetoExiste.Edicao = Convert.ToDateTime(objeto.EdicaoFormatado);
                    // EmpresaID comes from the caller's company, not from the cloud record, so the
                    // local row is tied to whichever company is passed in.
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Ativo = objeto.Ativo;
                    objetoExiste.Tipo = objeto.Tipo;
                    objetoExiste.Usuario = objeto.Usuario;
                    objetoExiste.Senha = objeto.Senha;
                    objetoExiste.MerchandId = objeto.MerchandId;
                    objetoExiste.SegundosRequisicao = objeto.SegundosRequisicao;
                    objetoExiste.SomNovoPedido = objeto.SomNovoPedido;   
                    objetoExiste.AcompanhamentoWhatsapp = objeto.AcompanhamentoWhatsapp;
                    objetoExiste.AceitarSemPerguntar = objeto.AceitarSemPerguntar;                    
                    objetoExiste.Status = objeto.Status;
                    objetoExiste.AutenticacaoPedido = objeto.AutenticacaoPedido;                    
                    objetoExiste.ImagemProduto = objeto.ImagemProduto;
                    objetoExiste.ImagemProdutoDetalhe = objeto.ImagemProdutoDetalhe;
                    objetoExiste.Url = objeto.Url;
                    objetoExiste.Versao = objeto.Versao;
                    objetoExiste.NumeroUltimoPedido = objeto.NumeroUltimoPedido;
                    objetoExiste.Token = objeto.Token;
                    objetoExiste.refreshToken = objeto.refreshToken;
                    objetoExiste.Nome = objeto.Nome;
                    objetoExiste.Descricao = objeto.Descricao;
                    objetoExiste.MapearDesconto = objeto.MapearDesconto;
                    objetoExiste.MapearDescontoPercentual = objeto.MapearDescontoPercentual;
                    objetoExiste.MapearDescontoPor = objeto.MapearDescontoPor;
                    objetoExiste.Entrega = objeto.Entrega;
                    objetoExiste.CardapioDigital = objeto.CardapioDigital;
                    objetoExiste.IntegrarComFrete = objeto.IntegrarComFrete;
                    objetoExiste.IntegracaoEntregaFacil = objeto.IntegracaoEntregaFacil;
                    objetoExiste.AnalisarEventosCancelamento = objeto.AnalisarEventosCancelamento;
                    objetoExiste.NovaApi = objeto.NovaApi;
                    objetoExiste.userCode = objeto.userCode;
                    objetoExiste.authorizationCodeVerifier = objeto.authorizationCodeVerifier;
                    objetoExiste.verificationUrl = objeto.verificationUrl;
                    objetoExiste.verificationUrlComplete = objeto.verificationUrlComplete;
                    objetoExiste.expiresIn = objeto.expiresIn;
                    objetoExiste.authorizationCode = objeto.authorizationCode;

                    // The branch GUID is required, because Guid.Parse throws on a null or
                    // malformed value.
                    var estabelecimentoGuid = Guid.Parse(objeto.EstabelecimentoGuid);
                    EmpresaServico empresaServico = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                    var estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelecimentoGuid);
                    // When no branch is found or created, EstabelecimentoID keeps whatever it
                    // already held.
                    if (estabelecimento != null)
                    {
                        objetoExiste.EstabelecimentoID = estabelecimento.ID;
                    }

                    // Both discount payment-method links are optional. An empty GUID skips the
                    // lookup and leaves the stored ID as it was, without clearing it.
                    if (!String.IsNullOrEmpty(objeto.MapearDescontoFormaPagamentoGuid))
                    {
                        var MapearDescontoFormaPagamentoGuid = Guid.Parse(objeto.MapearDescontoFormaPagamentoGuid);
                        FormaPagamentoServico formaPagamentoServico = new FormaPagamentoServico(_context, _caminhoServidor, _guid, _token);
                        var formaPagamentoMapearDesconto = formaPagamentoServico.BuscaOuCriacaoPorGuid(empresa, MapearDescontoFormaPagamentoGuid);
                        if (formaPagamentoMapearDesconto != null)
                        {
                            objetoExiste.MapearDescontoFormaPagamentoID = formaPagamentoMapearDesconto.ID;
                        }
                    }

                    if (!String.IsNullOrEmpty(objeto.MapearDescontoFormaPagamento2Guid))
                    {
                        var MapearDescontoFormaPagamento2Guid = Guid.Parse(objeto.MapearDescontoFormaPagamento2Guid);
                        FormaPagamentoServico formaPagamentoServico = new FormaPagamentoServico(_context, _caminhoServidor, _guid, _token);
                        var formaPagamentoMapearDesconto2 = formaPagamentoServico.BuscaOuCriacaoPorGuid(empresa, MapearDescontoFormaPagamento2Guid);
                        if (formaPagamentoMapearDesconto2 != null)
                        {
                            objetoExiste.MapearDescontoFormaPagamento2ID = formaPagamentoMapearDesconto2.ID;
                        }
                    }



                    //Insere o novo k
                    if (objetoExiste.ID == 0)
                    {
                        // Inclusao and GUID are written only on insert, so an existing record
                        // keeps its original creation time and identity.
                        objetoExiste.Inclusao = Convert.ToDateTime(objeto.InclusaoFormatado);
                        objetoExiste.GUID = objeto.GUID;
                        // Save runs once per record inside the loop, so earlier records have
                        // already gone through Save when a later one throws.
                        _context.MarketPlace.Add(objetoExiste);
                    }
                    //Salva todos as Movientacoes
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // The new exception does not carry ex as its InnerException. Only the text
                // returned for it is kept after the prefix.
                throw new Exception("MarketPlace: " + InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Returns the local record with this GUID and fetches from the cloud only on a miss.
        /// Returns null when the cloud also has nothing for it.
        /// </summary>
        public MarketPlace BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var objetoExiste = _context.MarketPlace.FirstOrDefault(x => x.GUID == guid);
            if (objetoExiste != null)
                return objetoExiste;

            // An empty list from the cloud would make Sincroniza import every marketplace record,
            // not just this one.
            var resultado = JsonConvert.DeserializeObject<List<MarketPlace>>(ObterPorGuid("SincronizaMarketPlace", empresa.GUID, guid));
            //Atualiza os registros conforme os dados do servidor na nuvem
            if (!resultado.Any())
                return null;
            // Sincroniza adds and saves the record, so the repeated query below can find it. If
            // the cloud answers with a different GUID, that query still returns null.
            Sincroniza(empresa, resultado.ToList());
            //Procura novamente
            return _context.MarketPlace.FirstOrDefault(x => x.GUID == guid);
        }


    }
}
