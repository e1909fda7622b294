/*
 * Reads and saves the mappings between a marketplace's payment codes and names and the company's
 * own payment methods, always scoped to the user's company. Single saves first run the business
 * validation and then a permission check that depends on whether the record is new or existing.
 * Batch saves validate each item inline and then check permission inside one transaction. GetJson
 * turns loaded records into anonymous objects that expose related records by GUID instead of by
 * numeric ID.
 */
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Repository.Movimentacao
{
    public class MarketPlaceFormaPagamentoRepository : GenericRepository<MarketPlaceFormaPagamento>
    {
        public MarketPlaceFormaPagamentoRepository(EntitiesContext context)
            : base(context)
        {

        }

        /// <summary>
        /// The query is returned unexecuted, so it runs only when enumerated and needs the context
        /// to still be alive then; results are not tracked by the context.
        /// </summary>
        public IEnumerable<MarketPlaceFormaPagamento> ObterTodosPorMarketPlaceDetachado(int empresaId, int marketPlaceId)
        {
            return context.MarketPlaceFormaPagamento
                .AsNoTracking()
                .Where(w => w.EmpresaID == empresaId && w.MarketPlaceID == marketPlaceId);
        }

        /// <summary>
        /// Matches on company, establishment, marketplace and code together, so the same code may
        /// exist under a different marketplace or establishment.
        /// </summary>
        public bool JaExisteCodigoComMarketPlace(int empresaId, long estabelecimentoId, int marketPlaceId, string codigo)
        {
            return context.MarketPlaceFormaPagamento
                .AsNoTracking()
                .Any(a => a.EmpresaID == empresaId && a.EstabelecimentoID == estabelecimentoId && a.MarketPlaceID == marketPlaceId && a.MarketPlaceCodigo == codigo);
        }

        /// <summary>
        /// Returns a result whose Success stays false with a Message on validation, permission or
        /// lookup failure; nothing is saved in those cases.
        /// </summary>
        public GenericSimpleResult Salvar(MarketPlaceFormaPagamento model, Usuario usuario)
        {
            try
            {
                GenericSimpleResult result = new GenericSimpleResult();

                var resultValidacao = Business.Movimentacao.MarketPlaceFormaPagamentoBusiness.Validacao(model);
                if (!resultValidacao.Success)
                {
                    result.Message = resultValidacao.Message;
                    return result;
                }

                var autorizacaoRepo = new AutorizacaoRepository(context);

                // An ID of 0 means a new record, which is checked against the "Novo" permission;
                // any other ID is treated as an edit.
                if (model.ID == 0)
                {
                    if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/MarketPlaceFormaPagamento/Novo", ""))
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    // The company always comes from the user, never from the incoming model.
                    model.EmpresaID = usuario.EmpresaID;

                    context.MarketPlaceFormaPagamento.Add(model);
                }
                else
                {
                    if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/MarketPlaceFormaPagamento/Editar", ""))
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    // A record from another company is reported as not found, so one company
                    // cannot edit another's rows by guessing IDs.
                    var modelOld = ObterPorId(model.ID);
                    if (modelOld == null || modelOld.EmpresaID != usuario.EmpresaID)
                    {
                        result.Message = "Atenção: Registro não encontrado";
                        return result;
                    }

                    // Only these fields are copied onto the loaded record; its ID, GUID, company
                    // and inclusion data keep their stored values.
                    modelOld.Edicao = model.Edicao;
                    modelOld.EstabelecimentoID = model.EstabelecimentoID;
                    modelOld.FormaPagamentoID = model.FormaPagamentoID;
                    modelOld.MarketPlaceID = model.MarketPlaceID;
                    modelOld.MarketPlaceCodigo = model.MarketPlaceCodigo;
                    modelOld.MarketPlaceNome = model.MarketPlaceNome;
                }

                context.SaveChangesBasicAuditoria(usuario);

                result.Success = true;
                return result;
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception whose message is built from ex by
                // InnerException.Exception.
                throw new Exception(InnerException.Exception(ex));
            }
        }

        public GenericSimpleResult SalvarLote(List<MarketPlaceFormaPagamento> dados, Usuario usuario)
        {
            // Scope.Complete is reached only after SaveChanges succeeds, so every early return
            // leaves the scope uncompleted and its work is rolled back on disposal.
            using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions() { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {
                    GenericSimpleResult result = new GenericSimpleResult();

                    // Validation stops at the first failing item and reports only that item's
                    // message.
                    foreach (var model in dados)
                    {
                        model.EmpresaID = usuario.EmpresaID;

                        if (model.EstabelecimentoID == 0)
                        {
                            result.Message = "Campo Estabelecimento Obrigatório";
                            return result;
                        }

                        if (model.MarketPlaceID == 0)
                        {
                            result.Message = "Campo MarketPlace Obrigatório";
                            return result;
                        }

                        if (model.FormaPagamentoID == 0)
                        {
                            result.Message = "Campo Forma de Pagamento Obrigatório";
                            return result;
                        }

                        if (string.IsNullOrEmpty(model.MarketPlaceCodigo))
                        {
                            result.Message = "Campo Código Obrigatório";
                            return result;
                        }

                        if (string.IsNullOrEmpty(model.MarketPlaceNome))
                        {
                            result.Message = "Atenção: Campo Nome Obrigatório";
                            return result;
                        }

                        // The query goes to the database, so it finds codes that are already saved
                        // but not ones added earlier in this same loop.
                        if (JaExisteCodigoComMarketPlace(usuario.EmpresaID, model.EstabelecimentoID, model.MarketPlaceID, model.MarketPlaceCodigo))
                        {
                            result.Message = "Já existe Código MarketPlace cadastrado: " + model.MarketPlaceCodigo;
                            return result;
                        }

                        context.MarketPlaceFormaPagamento.Add(model);
                    }

                    var autorizacaoRepo = new AutorizacaoRepository(context);

                    // Permission is checked once for the whole batch, after every item has been
                    // validated and added.
                    if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/MarketPlaceFormaPagamento/Novo", ""))
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    context.SaveChanges();
                    scope.Complete();

                    result.Success = true;
                    return result;
                }
                catch (Exception ex)
                {
                    scope.Dispose();
                    throw new Exception(InnerException.Exception(ex));
                }
            }
        }

        /// <summary>
        /// Each record needs its Estabelecimento, FormaPagamento and MarketPlace set to non-null
        /// values, since their GUIDs are read; the projection is lazy and runs when the result is
        /// enumerated.
        /// </summary>
        public object GetJson(List<MarketPlaceFormaPagamento> objetos, string empresaGuid)
        {
            return objetos.Select(i => new
            {
                i.ID,
                GUID = i.GUID.ToString(),
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                EstabelecimentoID = i.Estabelecimento.GUID,
                FormaPagamentoID = i.FormaPagamento.GUID,
                MarketPlaceID = i.MarketPlace.GUID,
                i.MarketPlaceCodigo,
                i.MarketPlaceNome,
            });
        }
    }
}
