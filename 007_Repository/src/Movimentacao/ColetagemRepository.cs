/*
 * Stores, searches and moves collection records (Coletagem) with their items and additional
 * records through edits, additional quantities, returns, finalisation, reversal and status-only
 * deletion. Each write method opens a transaction on the shared context, checks ColetagemBusiness
 * validation and a route permission through AutorizacaoRepository, and mostly reloads the record
 * by ID and treats records of another company as not found. It then changes tracked entities,
 * saves, commits and reports the outcome as a GenericSimpleResult. Items keep Realizado = Entrada
 * + Adicional − Devolucao and CustoTotal = Realizado × Custo. Finalizar turns each item's
 * Realizado into stock output rows tagged with ColetagemID, which Estornar cancels and
 * AtualizaEstoqueiPOS exports.
 */
namespace Repository.Movimentacao
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Data.SqlClient;
    using Infra.Resource;

    using ViewModels.Movimentacao;
    using ViewModels.Estoque;

    using Models;
    using Models.Movimentacao;
    using Models.Seguranca;
    using Models.dbo;
    using Models.Estoque;

    using Business.Movimentacao;

    using Repository.Seguranca;
    using Repository.Configuracao;

    /// <summary>
    /// Repository for Coletagem over the EntitiesContext from GenericRepository; entities loaded by
    /// ObterPorId stay tracked by that context and are written by the save call of the same method.
    /// </summary>
    public class ColetagemRepository : GenericRepository<Coletagem>
    {
        public ColetagemRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns every collection of the company and establishment pair, newest Inclusao first,
        /// with no status filter, so deleted and reversed ones are included.
        /// </summary>
        public List<Coletagem> ObterTodosPorEmpresaEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.Coletagem.Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId).OrderByDescending(o => o.Inclusao).ToList();
        }

        /// <summary>
        /// Rebuilds a comma-separated list keeping only tokens that parse as long, written back
        /// with long.ToString; null or empty input is returned unchanged. Example: " 3, x,5 "
        /// becomes "3,5", and "x" alone becomes an empty string, which makes Pesquisa skip that
        /// filter.
        /// </summary>
        private static string ListaNumerica(string valores)
        {
            if (string.IsNullOrEmpty(valores))
                return valores;

            var ids = new List<string>();
            foreach (var valor in valores.Split(','))
            {
                long id;
                if (long.TryParse(valor.Trim(), out id))
                    ids.Add(id.ToString());
            }

            return string.Join(",", ids);
        }

        public List<ColetagemViewModel> Pesquisa(int empresaId, long estabelecimentoId, ColetagemFiltroViewModel filtros)
        {
            // Bounds cover the whole first and last day as month-first text; the end stops at .997
            // because SQL Server datetime stores thousandths in steps of about 3 ms, and .999
            // would round up to the next midnight.
            string inicio = Convert.ToDateTime(filtros.Inicio).ToString("MM/dd/yyyy 00:00:00.000");
            string fim = Convert.ToDateTime(filtros.Fim).ToString("MM/dd/yyyy 23:59:59.997");
            // atributo gathers the WHERE conditions: TipoPeriodo 0, 1 or 2 picks Inclusao, Inicio
            // or Fim as the date column, and each non-empty cleaned list then adds an AND clause.
            string atributo = "";

            // The cleaned lists are placed directly into the SQL text as IN lists, so only numeric
            // tokens reach the query.
            string responsaveis = ListaNumerica(filtros.Responsaveis);
            string situacoes = ListaNumerica(filtros.Situacoes);
            string produtos = ListaNumerica(filtros.Produtos);

            //periodo armazenado
            //0 - Digitação
            //1 - Abertura
            //2 - Encerramento

            //interface periodo
            //0 - Digitação
            //1 - Abertura
            //2 - Encerramento

            if (filtros.TipoPeriodo == 0)
                atributo = string.Format(" C.Inclusao BETWEEN '{0}' AND '{1}' ", inicio, fim);
            else if (filtros.TipoPeriodo == 1)
                atributo = string.Format(" C.Inicio BETWEEN '{0}' AND '{1}' ", inicio, fim);
            else if (filtros.TipoPeriodo == 2)
                atributo = string.Format(" C.Fim BETWEEN '{0}' AND '{1}' ", inicio, fim);

            //filtro responsavel
            if (!string.IsNullOrEmpty(responsaveis))
                atributo += string.Format(" AND ('{0}' = '0' OR C.ResponsavelID IN ({0})) ", responsaveis);

            //filtro situacao
            if (!string.IsNullOrEmpty(situacoes))
                if (situacoes == "0")
                    atributo += string.Format(" AND C.Situacao = 0 ", situacoes);
                else
                    atributo += string.Format(" AND ('{0}' = '0' OR C.Situacao IN ({0})) ", situacoes);

            //filtro produto
            if (!string.IsNullOrEmpty(produtos))
                atributo += string.Format(" AND ('{0}' = '0' OR C.ItemFinalID IN ({0})) ", produtos);

            // A list that is exactly "0" disables its filter: responsaveis "0" gives '0' = '0',
            // true for every row, while "3,5" gives '3,5' = '0', false, so IN (3,5) decides.
            // Situacoes "0" is the exception and filters to Situacao = 0. The joins are inner, so
            // a row without a matching person, item or establishment is left out.
            string sql = string.Format(@"SELECT
	                                        C.ID, C.Edicao, C.Inclusao, C.Inicio, C.Fim, C.Situacao, C.ResponsavelID, P.Nome Responsavel, C.ItemFinalID, I.Nome ItemFinal, C.ValorTotal, C.QuantidadeTotal, E.Nome Estabelecimento
                                        FROM
	                                        Movimentacao.Coletagem C
                                            INNER JOIN dbo.Pessoa P ON C.ResponsavelID = P.ID
	                                        INNER JOIN Movimentacao.Item I ON C.ItemFinalID = I.ID
	                                        INNER JOIN dbo.Estabelecimento E ON C.EstabelecimentoID = E.ID
                                        WHERE
	                                    C.EmpresaID = {0} AND C.EstabelecimentoID = {1} AND {2}", empresaId, estabelecimentoId, atributo);

            // Columns bind to ColetagemViewModel properties by name, which is why the joined names
            // are aliased Responsavel, ItemFinal and Estabelecimento.
            var result = context.Database.SqlQuery<ColetagemViewModel>(sql).ToList();

            return result;
        }

        /// <summary>
        /// Creates a collection when model.ID is 0, otherwise edits it, in one transaction.
        /// Validation runs before the permission check. Each early return leaves the using block
        /// without Commit, so the transaction is rolled back when it is disposed.
        /// </summary>
        public GenericSimpleResult Salvar(Coletagem model, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    //validação
                    var valida = ColetagemBusiness.Validacao(model);

                    if (!valida.Success)
                    {
                        result.Message = valida.Message;
                        return result;
                    }

                    AutorizacaoRepository autorizacao = new AutorizacaoRepository(context);

                    //Novo
                    if (model.ID == 0)
                    {
                        if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Coletagem/Novo"))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }

                        // Company, establishment and responsible come from the logged user, not
                        // the request; PessoaID.Value throws for a user without a person, and the
                        // catch turns that into the returned message.
                        model.EmpresaID = usuario.EmpresaID;
                        model.EstabelecimentoID = usuario.EstabelecimentoID;
                        model.ResponsavelID = usuario.PessoaID.Value;

                        NovoBasic(model);

                        // The record is reloaded through ObterPorId with model.ID after NovoBasic,
                        // and the same item synchronisation as in the edit branch runs on the
                        // loaded entity.
                        var entity = ObterPorId(model.ID);
                        entity.Inicio = model.Inicio;
                        entity.ItemFinalID = model.ItemFinalID;

                        // Walks from the end so that a removal cannot shift the indices still to
                        // visit; each stored item whose ID is not in the request is deleted.
                        for (int i = entity.ColetagemItem.Count - 1; i >= 0; i--)
                        {
                            if (model.ColetagemItem.All(x => x.ID != entity.ColetagemItem.ElementAt(i).ID))
                                context.ColetagemItem.Remove(entity.ColetagemItem.ElementAt(i));
                        }

                        foreach (var item in model.ColetagemItem)
                        {
                            // Request items with ID 0 become new rows; a nonzero ID not found
                            // among the stored items yields null and is skipped, not created.
                            var entityItem = item.ID == 0 ? new ColetagemItem() : entity.ColetagemItem.FirstOrDefault(x => x.ID == item.ID);
                            if (entityItem != null)
                            {
                                entityItem.ColetagemID = entity.ID;
                                entityItem.Entrada = item.Entrada;
                                entityItem.ItemID = item.ItemID;
                                entityItem.Custo = item.Custo;
                                // Realizado follows Entrada only while the stored Adicional is
                                // zero: Entrada 10 with Adicional 0 gives Realizado 10, but with
                                // Adicional 2 the earlier Realizado is kept, so quantities set by
                                // Adicional or Devolucao are not overwritten by an edit.
                                entityItem.Realizado = entityItem.Adicional == decimal.Zero ? item.Entrada : entityItem.Realizado;
                                if (item.ID == 0)
                                    entity.ColetagemItem.Add(entityItem);
                            }
                        }

                        context.SaveChangesBasic();
                    }
                    else //Editar
                    {
                        if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Coletagem/Editar"))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }

                        // The edit path treats a missing record and a record of another company
                        // alike, with the same not-found message.
                        var entity = ObterPorId(model.ID);

                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                        {
                            result.Message = "Coletagem não encontrado";
                            return result;
                        }
                        entity.Inicio = model.Inicio;
                        entity.ItemFinalID = model.ItemFinalID;

                        // Same synchronisation as for a new record: stored items missing from the
                        // request are deleted, matched ones updated and ID 0 ones added.
                        for (int i = entity.ColetagemItem.Count - 1; i >= 0; i--)
                        {
                            if (model.ColetagemItem.All(x => x.ID != entity.ColetagemItem.ElementAt(i).ID))
                                context.ColetagemItem.Remove(entity.ColetagemItem.ElementAt(i));
                        }

                        foreach (var item in model.ColetagemItem)
                        {
                            var entityItem = item.ID == 0 ? new ColetagemItem() : entity.ColetagemItem.FirstOrDefault(x => x.ID == item.ID);
                            if (entityItem != null)
                            {
                                entityItem.ColetagemID = entity.ID;
                                entityItem.Entrada = item.Entrada;
                                entityItem.ItemID = item.ItemID;
                                entityItem.Custo = item.Custo;
                                entityItem.Realizado = entityItem.Adicional == decimal.Zero ? item.Entrada : entityItem.Realizado;
                                if (item.ID == 0)
                                    entity.ColetagemItem.Add(entityItem);
                            }
                        }

                        context.SaveChangesBasic();
                    }

                    // Success is set only after SaveChangesBasic returns; if anything throws, the
                    // catch leaves it false and the transaction is disposed without Commit.
                    result.Success = true;
                    trans.Commit();
                }
                catch (Exception e)
                {
                    result.Message = InnerException.Exception(e);
                }
                finally
                {
                    trans.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes by status only: it changes Situacao on the instance passed in, without reloading
        /// it by ID, and saves through SaveChanges(usuario) instead of SaveChangesBasic.
        /// </summary>
        public GenericSimpleResult ExcluirColetagem(Coletagem model, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacao = new AutorizacaoRepository(context);

                    if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Coletagem/Excluir"))
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    // Finalizado is tested first so it gets its own message; any other status than
                    // Aberto is then refused, so only open collections reach Excluido.
                    if (model.Situacao == (byte)Enumerador.Movimentacao.ColetagemSituacao.Finalizado)
                    {
                        result.Message = "Coletagem se encontra finalizado";
                        return result;
                    }

                    if (model.Situacao != (byte)Enumerador.Movimentacao.ColetagemSituacao.Aberto)
                    {
                        result.Message = "Só pode excluir uma coletagem caso esteja aberto";
                        return result;
                    }

                    model.Situacao = (byte)Enumerador.Movimentacao.ColetagemSituacao.Excluido;

                    context.SaveChanges(usuario);
                    trans.Commit();

                    result.Success = true;
                }
                catch (Exception e)
                {
                    result.Message = InnerException.Exception(e);
                }
                finally
                {
                    trans.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Adds this call's additional records to a stored collection and recomputes each item's
        /// Adicional, Realizado and CustoTotal, creating items for products that had none, all in
        /// one transaction.
        /// </summary>
        public GenericSimpleResult Adicional(Coletagem model, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    var valida = ColetagemBusiness.ValidacaoAdicional(model);

                    if (!valida.Success)
                    {
                        result.Message = valida.Message;
                        return result;
                    }

                    AutorizacaoRepository autorizacao = new AutorizacaoRepository(context);

                    if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Coletagem/Adicional"))
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    // Reloaded by ID with the company check, so the changes below apply to the
                    // stored entity and not to the request object.
                    var entity = ObterPorId(model.ID);

                    if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                    {
                        result.Message = "Coletagem não encontrado";
                        return result;
                    }

                    // Request items are matched to stored ones by ID. Example: Entrada 10, stored
                    // Adicional 2, new records totalling 3 for the item and Devolucao 1 give
                    // Adicional 5, Realizado 14 and CustoTotal 14 × Custo.
                    foreach (var item in model.ColetagemItem)
                    {
                        var coletagemItem = entity.ColetagemItem.FirstOrDefault(f => f.ID == item.ID);
                        if (coletagemItem != null)
                        {
                            coletagemItem.Devolucao = item.Devolucao;

                            // Adds the sum of this call's new additional records for this item
                            // to the current Adicional, so the value accumulates across calls.
                            // Where is never null, so an empty set sums to 0.
                            var listAdicional = model.ColetagemAdicional.Where(w => w.ItemID == item.ItemID);
                            coletagemItem.Adicional += listAdicional != null ? listAdicional.Sum(s => s.Quantidade) : 0;

                            coletagemItem.Realizado = coletagemItem.Entrada + coletagemItem.Adicional - item.Devolucao;
                            coletagemItem.CustoTotal = coletagemItem.Realizado * coletagemItem.Custo;
                        }
                    }

                    // Stored items with no request item of the same ItemID also get this call's
                    // sums, keeping their stored Devolucao. This runs only when the item counts
                    // differ, and it matches by ItemID where the loop above matched by ID.
                    if (model.ColetagemItem.Count != entity.ColetagemItem.Count)
                    {
                        foreach (var item in entity.ColetagemItem)
                        {
                            if (model.ColetagemItem.FirstOrDefault(f => f.ItemID == item.ItemID) == null)
                            {
                                var listAdicional = model.ColetagemAdicional.Where(w => w.ItemID == item.ItemID);
                                item.Adicional += listAdicional != null ? listAdicional.Sum(s => s.Quantidade) : 0;

                                item.Realizado = item.Entrada + item.Adicional - item.Devolucao;
                                item.CustoTotal = item.Realizado * item.Custo;
                            }
                        }
                    }

                    // Each new additional record is tied to this collection and to the current
                    // user as responsible. An item not yet in the list is created with the
                    // product's CustoTotal as its cost and the sum of this call's records for the
                    // product as its Adicional and Realizado. That product lookup is limited to
                    // the user's company, and a miss makes itemProduto null.
                    foreach (var coletagemAdicional in model.ColetagemAdicional)
                    {
                        coletagemAdicional.ColetagemID = entity.ID;
                        coletagemAdicional.ResponsavelID = usuario.PessoaID.Value;
                        entity.ColetagemAdicional.Add(coletagemAdicional);

                        // Once an item has been created for a product, later records for that
                        // product find it here, so only one item per product is added. Its
                        // Adicional already holds the total of all this call's records: records of
                        // 2 and 3 for a product without an item give one new item with Adicional
                        // 5.
                        var item = entity.ColetagemItem.FirstOrDefault(f => f.ItemID == coletagemAdicional.ItemID);
                        if (item == null)
                        {
                            var itemProduto = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == coletagemAdicional.ItemID && f.EmpresaID == usuario.EmpresaID);
                            item = new ColetagemItem();
                            item.GUID = Guid.NewGuid();
                            item.Inclusao = DateTime.Now;
                            item.Edicao = DateTime.Now;
                            item.ItemID = coletagemAdicional.ItemID;
                            item.Custo = itemProduto.CustoTotal;
                            item.Adicional = model.ColetagemAdicional.Where(w => w.ItemID == coletagemAdicional.ItemID).Sum(s => s.Quantidade);
                            item.Realizado = item.Entrada + item.Adicional - item.Devolucao;
                            item.CustoTotal = item.Realizado * item.Custo;
                            entity.ColetagemItem.Add(item);
                        }
                    }

                    // Item quantities, new additional records and new items are saved together;
                    // Success and Commit follow only if the save succeeds.
                    context.SaveChangesBasic();

                    result.Success = true;
                    trans.Commit();
                }
                catch (Exception e)
                {
                    result.Message = InnerException.Exception(e);
                }
                finally
                {
                    trans.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Stores the return quantities and the totals sent by the client, recomputes item
        /// quantities from the stored additional records and moves the collection to the Devolucao
        /// status in one transaction.
        /// </summary>
        public GenericSimpleResult Devolucao(Coletagem model, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacao = new AutorizacaoRepository(context);

                    if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Coletagem/Devolucao"))
                    {
                        result.Message = "Você não tem autorização para devolução";
                        return result;
                    }


                    var entity = ObterPorId(model.ID);

                    if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                    {
                        result.Message = "Coletagem não encontrado";
                        return result;
                    }

                    // ValorTotal and QuantidadeTotal are copied from the request as they are; this
                    // method does not recalculate them from the items.
                    entity.ValorTotal = model.ValorTotal;
                    entity.QuantidadeTotal = model.QuantidadeTotal;
                    entity.Situacao = (byte)Enumerador.Movimentacao.ColetagemSituacao.Devolucao;

                    foreach (var item in model.ColetagemItem)
                    {
                        var coletagemItem = entity.ColetagemItem.FirstOrDefault(f => f.ID == item.ID);
                        if (coletagemItem != null)
                        {
                            coletagemItem.Devolucao = item.Devolucao;


                            // Unlike Adicional, this replaces Adicional with the sum of all stored
                            // additional records for the item rather than adding to it, so
                            // repeated calls give the same value: stored records of 2 and 3 give 5
                            // whatever Adicional held before.
                            var listAdicional = entity.ColetagemAdicional.Where(w => w.ItemID == item.ItemID);
                            coletagemItem.Adicional = listAdicional != null ? listAdicional.Sum(s => s.Quantidade) : 0;

                            // Realizado uses the Adicional just summed from the stored records,
                            // not the one sent with the incoming model item.
                            coletagemItem.Realizado = coletagemItem.Entrada + coletagemItem.Adicional - item.Devolucao;
                            coletagemItem.CustoTotal = coletagemItem.Realizado * coletagemItem.Custo;
                        }
                    }

                    // Stored items absent from the request are recomputed the same way from the
                    // stored records, with their stored Devolucao.
                    if (model.ColetagemItem.Count != entity.ColetagemItem.Count)
                    {
                        foreach (var item in entity.ColetagemItem)
                        {
                            if (model.ColetagemItem.FirstOrDefault(f => f.ItemID == item.ItemID) == null)
                            {
                                var listAdicional = entity.ColetagemAdicional.Where(w => w.ItemID == item.ItemID);
                                item.Adicional = listAdicional != null ? listAdicional.Sum(s => s.Quantidade) : 0;

                                item.Realizado = item.Entrada + item.Adicional - item.Devolucao;
                                item.CustoTotal = item.Realizado * item.Custo;
                            }
                        }
                    }

                    context.SaveChangesBasic();
                    trans.Commit();
                    result.Success = true;
                }
                catch (Exception e)
                {
                    result.Message = InnerException.Exception(e);
                }
                finally
                {
                    trans.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Closes a collection: sets Fim and the Finalizado status, takes each item's Realizado out
        /// of the stock of the product's output sector in this establishment and writes one Estoque
        /// movement per item, all in one transaction.
        /// </summary>
        public GenericSimpleResult Finalizar(int id, DateTime fim, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    // The record is loaded and checked for company before validation because
                    // ValidacaoFinalizar works on the stored entity, not on request data.
                    var model = ObterPorId(id);

                    if (model == null || model.EmpresaID != usuario.EmpresaID)
                    {
                        result.Message = "Coletagem não encontrado";
                        return result;
                    }

                    var valida = ColetagemBusiness.ValidacaoFinalizar(model);

                    if (!valida.Success)
                    {
                        result.Message = valida.Message;
                        return result;
                    }

                    AutorizacaoRepository autorizacao = new AutorizacaoRepository(context);
                    
                    if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Coletagem/Finalizar"))
                    {
                        result.Message = "Você não tem autorização para finalizar";
                        return result;
                    }

                    model.Fim = fim;
                    model.Situacao = (byte)Enumerador.Movimentacao.ColetagemSituacao.Finalizado;

                    foreach (var item in model.ColetagemItem)
                    {
                        // The product must have an output sector for this collection's
                        // establishment; one without it stops the whole finalisation with the
                        // product name in the message, and nothing is committed.
                        var setorSaida = item.Item.ItemSetorSaida.FirstOrDefault(f => f.EstabelecimentoID == model.EstabelecimentoID);
                        if (setorSaida == null)
                        {
                            result.Message = string.Format("Produto {0} sem setor de saída", item.Item.Nome);
                            return result;
                        }
                        // The balance is the ItemEstoque row for the same establishment and output
                        // sector. Example: Qtde 50 and Realizado 14 leave 36; without a row, a new
                        // one is created and reduced by 14 from the value it starts with.
                        var itemEstoque = item.Item.ItemEstoque.FirstOrDefault(f => f.EstabelecimentoID == model.EstabelecimentoID && f.SetorID == setorSaida.SetorID);
                        if (itemEstoque == null)
                        {
                            itemEstoque = new ItemEstoque();
                            itemEstoque.GUID = Guid.NewGuid();
                            itemEstoque.Inclusao = DateTime.Now;
                            itemEstoque.Edicao = DateTime.Now;
                            itemEstoque.EstabelecimentoID = setorSaida.EstabelecimentoID;
                            itemEstoque.SetorID = setorSaida.SetorID;
                            itemEstoque.ItemID = setorSaida.ItemID;
                            // Qtde and Qtde1 are both reduced by the same Realizado, in this
                            // branch and in the one for an existing row.
                            itemEstoque.Qtde -= item.Realizado;
                            itemEstoque.Qtde1 -= item.Realizado; ;

                            context.ItemEstoque.Add(itemEstoque);
                        }
                        else
                        {
                            itemEstoque.Qtde -= item.Realizado;
                            itemEstoque.Qtde1 -= item.Realizado;
                        }

                        // One Saida movement per item with Fator 1 and the positive Realizado as
                        // Qde; ColetagemID, the item GUID as TransacaoGUID and the collection GUID
                        // as TransacaoPaiGUID link it back to its source.
                        var estoque = new Estoque();
                        estoque.GUID = Guid.NewGuid();
                        estoque.Inclusao = DateTime.Now;
                        estoque.Edicao = DateTime.Now;
                        estoque.Emissao = DateTime.Now;
                        estoque.EmpresaID = usuario.EmpresaID;
                        estoque.EstabelecimentoID = setorSaida.EstabelecimentoID;
                        estoque.ColetagemID = model.ID;
                        estoque.Fator = 1;
                        estoque.ItemNome = setorSaida.Item.Nome;
                        estoque.ItemID = setorSaida.ItemID;
                        estoque.SetorID = setorSaida.SetorID;
                        estoque.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Normal;
                        estoque.Natureza = (short)Enumerador.Movimentacao.MovimentoNatureza.Saida;
                        estoque.PessoaID = usuario.PessoaID;
                        // usuario.Pessoa is dereferenced here, so a user without a loaded Pessoa
                        // ends in the catch with the whole finalisation rolled back.
                        estoque.PessoaNome = usuario.Pessoa.Nome;
                        estoque.Qde = item.Realizado;
                        estoque.TransacaoGUID = item.GUID;
                        estoque.TransacaoPaiGUID = model.GUID;
                        estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.Coletagem;
                        context.Estoque.Add(estoque);
                    }

                    context.SaveChangesBasic();
                    trans.Commit();

                    result.Success = true;
                }
                catch (Exception e)
                {
                    result.Message = InnerException.Exception(e);
                }
                finally
                {
                    trans.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Reverses a collection by setting Estornado and cancelling the Estoque movements tied to
        /// it; validation on the stored entity runs before the permission check.
        /// </summary>
        public GenericSimpleResult Estornar(int id, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    var model = ObterPorId(id);

                    if (model == null || model.EmpresaID != usuario.EmpresaID)
                    {
                        result.Message = "Coletagem não encontrado";
                        return result;
                    }

                    var valida = ColetagemBusiness.ValidacaoEstornar(model);

                    if (!valida.Success)
                    {
                        result.Message = valida.Message;
                        return result;
                    }
                    AutorizacaoRepository autorizacao = new AutorizacaoRepository(context);

                    if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Coletagem/Estornar"))
                    {
                        result.Message = "Você não tem autorização para finalizar";
                        return result;
                    }

                    model.Situacao = (byte)Enumerador.Movimentacao.ColetagemSituacao.Estornado;

                    // Movements are selected by ColetagemID and the user's company, which are the
                    // values Finalizar writes, and are cancelled through their Situacao rather
                    // than deleted.
                    foreach (var item in context.Estoque.Where(f => f.ColetagemID == id && f.EmpresaID == usuario.EmpresaID))
                    {
                        item.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Cancelado;
                    }

                    context.SaveChangesBasic();
                    trans.Commit();

                    result.Success = true;
                }
                catch (Exception e)
                {
                    result.Message = InnerException.Exception(e);
                }
                finally
                {
                    trans.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Exports the stock movements of a collection as AtualizarEstoqueViewModel entries
        /// identified by GUIDs, without a transaction or change tracking; rows are returned
        /// whatever their Situacao, so cancelled movements are included.
        /// </summary>
        public GenericResult<List<AtualizarEstoqueViewModel>> AtualizaEstoqueiPOS(Coletagem model)
        {
            var retorno = new GenericResult<List<AtualizarEstoqueViewModel>>();
            retorno.Result = new List<AtualizarEstoqueViewModel>();

            try
            {
                // The establishment comes from the navigation property or, if that is not loaded,
                // from an untracked lookup; its GUID is written on every entry.
                Estabelecimento estabelecimento = model.Estabelecimento;
                if (estabelecimento == null)
                    estabelecimento = context.Estabelecimento.AsNoTracking().FirstOrDefault(f => f.ID == model.EstabelecimentoID);

                // ToList loads all rows before the loop, so the fallback lookups inside run as
                // separate queries instead of while a reader is still open.
                foreach (var item in context.Estoque.AsNoTracking().Include(i => i.Item).Include(i => i.Setor).Where(e => e.ColetagemID == model.ID && e.EmpresaID == model.EmpresaID).ToList())
                {
                    var viewModel = new AtualizarEstoqueViewModel();
                    viewModel.Guid = item.GUID;
                    viewModel.Situacao = item.Situacao;
                    viewModel.Natureza = item.Natureza;

                    // Item and Setor are included in the query, but each falls back to a lookup by
                    // ID when its navigation is still null.
                    var itemProduto = item.Item;
                    if (itemProduto == null)
                        itemProduto = context.Item.AsNoTracking().FirstOrDefault(w => w.ID == item.ItemID);

                    viewModel.ItemGuid = itemProduto.GUID.ToString();

                    viewModel.Quantidade = item.Qde;
                    viewModel.Fator = item.Fator;
                    // Emissao is sent as day-first text to the minute, while Vencimento below uses
                    // the current culture's short date format.
                    viewModel.Emissao = item.Emissao.ToString("dd/MM/yyyy HH:mm");
                    viewModel.EstabelecimentoGuid = estabelecimento.GUID.ToString();

                    var setor = item.Setor;
                    if (setor == null)
                        setor = context.Setor.AsNoTracking().FirstOrDefault(f => f.ID == item.SetorID);

                    viewModel.SetorGuid = setor.GUID.ToString();

                    // Tipo.Value throws when Tipo is null; the catch then returns Success false
                    // with only the entries built before that row.
                    viewModel.Tipo = item.Tipo.Value;

                    if (item.TransacaoGUID.HasValue)
                    {
                        viewModel.TransacaoGuid = item.TransacaoGUID.Value.ToString();
                    }

                    if (item.TransacaoPaiGUID.HasValue)
                    {
                        viewModel.TransacaoPaiGuid = item.TransacaoPaiGUID.Value.ToString();
                    }

                    // Line and column are resolved only when their IDs are set, both from
                    // GradeItem, through the navigation first and a lookup by ID otherwise.
                    if (item.LinhaID.HasValue)
                    {
                        var linha = item.Linha;
                        if (linha == null)
                            linha = context.GradeItem.AsNoTracking().FirstOrDefault(f => f.ID == item.LinhaID.Value);

                        viewModel.LinhaGuid = linha.GUID.ToString();
                    }

                    if (item.ColunaID.HasValue)
                    {
                        var coluna = item.Coluna;
                        if (coluna == null)
                            coluna = context.GradeItem.AsNoTracking().FirstOrDefault(f => f.ID == item.ColunaID.Value);

                        viewModel.ColunaGuid = coluna.GUID.ToString();
                    }

                    viewModel.Lote = item.Lote;
                    viewModel.Fabricacao = item.Fabricacao;
                    viewModel.Serie = item.Serie;
                    if (item.Vencimento.HasValue)
                    {
                        viewModel.DataVencimento = item.Vencimento.Value.ToShortDateString();
                    }
                    retorno.Result.Add(viewModel);

                }

                retorno.Success = true;
            }
            catch (Exception e)
            {
                // The returned message uses InnerException.Exception with false, and the log entry
                // written with EventoLogRepository uses it with true, under a description holding
                // the collection ID.
                retorno.Message = InnerException.Exception(e, false);

                var eventoLogRepository = new EventoLogRepository(context);
                var descricao = string.Format("Coletagem: {0}", model.ID);
                eventoLogRepository.Salvar(model.EmpresaID, descricao, Infra.Resource.InnerException.Exception(e, true), 0, "");
            }

            return retorno;
        }
    }
}
