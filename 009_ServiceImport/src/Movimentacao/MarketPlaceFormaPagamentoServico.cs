/*
 * Copies mappings between marketplace payment entries and local payment methods from the server,
 * matching by GUID. Each mapping names an establishment, a marketplace and a payment method by
 * GUID, and each is resolved through its own service, which can import it first. Sincroniza saves
 * after each mapping. BuscaOuCriacaoPorGuid returns a local mapping, importing only that one when
 * it is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Resource;
using Models;
using Models.Movimentacao;
using ServiceImport.Configuracao;
using ServiceImport.Financeiro;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace ServiceImport.Movimentacao
{
    /// <summary>
    /// Builds its EmpresaServico, MarketPlaceServico and FormaPagamentoServico with the same
    /// context, so the referenced rows share one unit of work.
    /// </summary>
    public class MarketPlaceFormaPagamentoServico : BaseServico
    {
        public MarketPlaceFormaPagamentoServico(EntitiesContext context, string caminhoServidor, string guid , string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public MarketPlaceFormaPagamentoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Upserts the given mappings, or every mapping on the server when the list is empty.
        /// Mappings processed before a failure remain saved.
        /// </summary>
        public void Sincroniza(Models.dbo.Empresa empresa, List<MarketPlaceFormaPagamento> retornoObjetos)
        {
            try
            {
                // A failed request is thrown with the server message, then prefixed by the catch
                // block.
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult resultadoApi = ObterDados("/api/SincronizaMarketPlaceFormaPagamento/GetTodos?guid=");
                    if (resultadoApi.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<MarketPlaceFormaPagamento>>(resultadoApi.Message);
                    else
                        throw new Exception(resultadoApi.Message);
                }

                foreach (var item in retornoObjetos)
                {
                    // The lookup uses the GUID alone. An existing match has its EmpresaID
                    // overwritten below.
                    var guid = Guid.Parse(item.GUID.ToString());
                    var objetoExiste = _context.MarketPlaceFormaPagamento.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                        objetoExiste = new MarketPlaceFormaPagamento();

                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.MarketPlaceCodigo = item.MarketPlaceCodigo;
                    objetoExiste.MarketPlaceNome = item.MarketPlaceNome;

                    #region Estabelecimento

                    // No empty check is made here. A null, empty or malformed EstabelecimentoGuid
                    // makes Guid.Parse throw and stops the run.
                    var guidEstabelecimento = Guid.Parse(item.EstabelecimentoGuid);
                    var estabelecimentoServico = new EmpresaServico(_context, _caminhoServidor, _guid, _token); 
                    var estabelecimento = estabelecimentoServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, guidEstabelecimento);
                    // If the establishment cannot be found or imported, the mapping keeps its
                    // previous EstabelecimentoID.
                    if (estabelecimento != null)
                        objetoExiste.EstabelecimentoID = estabelecimento.ID;

                    #endregion

                    #region MarketPlace
                    // MarketPlaceGuid must also parse. A null lookup result leaves MarketPlaceID
                    // unchanged.
                    var guidMarketPlace = Guid.Parse(item.MarketPlaceGuid);
                    var marketPlaceServico = new MarketPlaceServico(_context, _caminhoServidor, _guid, _token);
                    var marketPlace = marketPlaceServico.BuscaOuCriacaoPorGuid(empresa, guidMarketPlace);
                    if (marketPlace != null)
                        objetoExiste.MarketPlaceID = marketPlace.ID;

                    #endregion

                    #region Forma Pagamento

                    // The payment method is resolved the same way. FormaPagamentoID is only
                    // assigned when the lookup returns an object.
                    var guidFormaPagamento = Guid.Parse(item.FormaPagamentoGuid);
                    var formaPagamento = new FormaPagamentoServico(_context, _caminhoServidor, _guid, _token);
                    var fp = formaPagamento.BuscaOuCriacaoPorGuid(empresa, guidFormaPagamento);
                    if (fp != null)
                        objetoExiste.FormaPagamentoID = fp.ID;
                    #endregion
                    
                    // Only a new mapping, with ID 0, receives Inclusao and GUID and is added to
                    // the context.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;
                        _context.MarketPlaceFormaPagamento.Add(objetoExiste);
                    }
                    // Saving after each mapping makes newly inserted rows visible to later lookups
                    // in the same run.
                    _context.Save();
                }
            }
            catch (Exception e)
            {
                // Errors from any of the three lookups also end up here, prefixed "MarketPlace
                // Forma Pagamento: ".
                throw new Exception("MarketPlace Forma Pagamento: " + InnerException.Exception(e));                
            }
        }

        /// <summary>
        /// Imoprta localmente caso nao exista na base local
        /// </summary>
        /// <param name="empresa"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public MarketPlaceFormaPagamento BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            // An existing local mapping is returned with no server request.
            var objeto = _context.MarketPlaceFormaPagamento.FirstOrDefault(x => x.GUID == guid);
            if (objeto != null)
                return objeto;

            // Requests only this mapping from the server, scoped by the company GUID.
            var json = ObterPorGuid("SincronizaMarketPlaceFormaPagamento", empresa.GUID, guid);
            var objetos = JsonConvert.DeserializeObject<List<MarketPlaceFormaPagamento>>(json);
            // An empty server reply would make Sincroniza download every mapping.
            if (!objetos.Any())
                return null;
            // The sync also imports the mapping's establishment, marketplace and payment method
            // before the mapping is read back.
            Sincroniza(empresa, objetos.ToList());
            return _context.MarketPlaceFormaPagamento.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
