using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Infra.Security;
using Infra.Resource;
using Models.Estoque;
using Models.Seguranca;
using Microsoft.AspNet.Identity;
using Models.Configuracao;
using Models;
using Repository.Seguranca;
using ViewModels.Estoque;
using Models.Movimentacao;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Repository.Movimentacao;
using Integration.Message;
using Repository.dbo;
using Repository.Configuracao;

namespace Repository.Estoque
{
    /// <summary>
    /// Every method works on the context field received through the constructor. Helper
    /// repositories built inside the methods are given that same context, so their reads and writes
    /// take part in whatever transaction the calling method has opened.
    /// </summary>
    public class CotacaoCompraRepository : GenericRepository<CotacaoCompra>
    {
        /// <summary>
        /// The caller owns the context and its lifetime. Sharing one context across repositories is
        /// what lets Salvar, Cancelar and the others validate, authorize and save inside a single
        /// BeginTransaction.
        /// </summary>
        public CotacaoCompraRepository(EntitiesContext context): base(context)
        {

        }

        /// <summary>
        /// Returns a tracked entity, so changes made to it by Salvar, Aprovar, EnviarEmail and the
        /// price methods are written by their later Save call. It returns null when the ID exists
        /// only under another company.
        /// </summary>
        public CotacaoCompra ObterPorId(int empresaId, long id)
        {
            return context.CotacaoCompra.FirstOrDefault(x => x.EmpresaID == empresaId && x.ID == id);
        }

        public List<CotacaoCompra> GetPeriodoPorValidade(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            // Truncates the start to midnight so the whole first day is included whatever time the
            // caller passed; an inicio of 14:30 becomes 00:00:00.000 of the same day.
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            // Pushes the end to the last representable instant of that day. The .997 ceiling stays
            // below midnight even on a SQL Server datetime column, which rounds .998 and .999 up
            // into the next day.
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // Both bounds are inclusive and the results are untracked, so editing the returned
            // objects has no effect on the database.
            return context.CotacaoCompra.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Validade.CompareTo(dataInicio) >= 0 && x.Validade.CompareTo(datafim) <= 0).ToList();
        }
        /// <summary>
        /// Same whole-day window as GetPeriodoPorValidade, but filtered on the Inclusao timestamp
        /// instead of Validade.
        /// </summary>
        public List<CotacaoCompra> GetPeriodoPorInclusao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            return context.CotacaoCompra.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Inclusao.CompareTo(dataInicio) >= 0 && x.Inclusao.CompareTo(datafim) <= 0).ToList();
        }

        /// <summary>
        /// Computes the next sequential Codigo per company and establishment: the highest existing
        /// code plus one, or 1 when the establishment has none.
        /// </summary>
        public long ObterProximoCodigo(int empresaId, long estabelecimentoId)
        {
            // The rows are loaded with ToList so the string-to-number conversion runs in .NET
            // rather than in the query. With codes "3", "12" and "7" the maximum is 12 and the
            // result is 13. A Codigo that is not a whole number makes Convert.ToInt32 throw.
            return Convert.ToInt64((context.CotacaoCompra.Any(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId)) ?
            context.CotacaoCompra.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId).ToList().Max(x => Convert.ToInt32(x.Codigo)) : 0) + 1;
        }

        /// <summary>
        /// Builds one SQL statement as text from the filter and lets Entity Framework map each
        /// result row onto CotacaoCompraViewModel. Company and establishment are always applied;
        /// every other condition is appended only when its filter field holds a non-default value.
        /// </summary>
        public IEnumerable<CotacaoCompraViewModel> Pesquisa(CotacaoCompraFiltroViewModel filtro)
        {
            // Despite its name, this string collects every optional condition, not only the date
            // range. Each piece starts with " AND " so it can follow the fixed WHERE clause
            // directly.
            var filterByDate = "";
            // Tipo selects the date column. 0 filters on Validade, 1 on Inclusao, and any other
            // value falls back to Validade. The range uses the same whole-day 00:00:00.000 to
            // 23:59:59.997 bounds as GetPeriodoPorValidade.
            if (filtro.Tipo == 0)
            {
                filterByDate += string.Format($" AND CC.Validade BETWEEN '{filtro.InicioDateTime.ToString("MM/dd/yyyy")} 00:00:00.000' AND '{filtro.FimDateTime.ToString("MM/dd/yyyy")} 23:59:59.997'");
            }
            else if (filtro.Tipo == 1)
            {
                filterByDate += string.Format($" AND CC.Inclusao BETWEEN '{filtro.InicioDateTime.ToString("MM/dd/yyyy")} 00:00:00.000' AND '{filtro.FimDateTime.ToString("MM/dd/yyyy")} 23:59:59.997'");
            }
            else
            {
                filterByDate += string.Format($" AND CC.Validade BETWEEN '{filtro.InicioDateTime.ToString("MM/dd/yyyy")} 00:00:00.000' AND '{filtro.FimDateTime.ToString("MM/dd/yyyy")} 23:59:59.997'");
            }

            // A Situacao of 10 means no status filter; any other value is matched exactly against
            // CC.Situacao.
            if (filtro.Situacao != 10)
            {
                filterByDate += " AND CC.Situacao = " + filtro.Situacao;
            }

            // A zero in ResponsavelID, SetorID or Numero leaves that filter off. Numero is
            // compared against the quotation's Codigo, not its ID.
            if (filtro.ResponsavelID != 0)
            {
                filterByDate += " AND CC.ResponsavelID = " + filtro.ResponsavelID;
            }

            if (filtro.SetorID != 0)
            {
                filterByDate += " AND CC.SetorID = " + filtro.SetorID;
            }

            if (filtro.Numero != 0)
            {
                filterByDate += " AND CC.Codigo = " + filtro.Numero;
            }

            // Setor and the responsible Pessoa are inner joins, so quotations whose SetorID or
            // ResponsavelID has no matching row are excluded. Solicitante and Aprovador are left
            // joins, so their name columns come back null when unset. Column aliases must match
            // CotacaoCompraViewModel property names for the mapping to fill them.
            var query = string.Format($@"SELECT
                                        CC.ID,
	                                    CC.Inclusao,
	                                    CC.Validade,
	                                    CC.Codigo,
	                                    P.Codigo CodigoResponsavel,
	                                    P.Nome Responsavel,
	                                    CC.TotalCustoAtual,
	                                    CC.TotalCustoIdeal,
	                                    CC.Tipo,
                                        CC.Situacao,
	                                    ISNULL(S.Nome, '') AS Setor,
	                                    SO.Nome Solicitante,
										SO.Apelido SolicitanteApelido,
										AP.Nome Aprovador,
										AP.Apelido AprovadorApelido
                                    FROM
	                                    Estoque.CotacaoCompra CC
	                                    INNER JOIN Estoque.Setor S ON CC.SetorID = S.ID
										INNER JOIN Pessoa P ON CC.ResponsavelID = P.ID
										LEFT JOIN Pessoa SO ON CC.SolicitanteID = SO.ID
										LEFT JOIN Pessoa AP ON CC.AprovadoID = AP.ID
                                    WHERE
	                                    CC.EmpresaID = {filtro.EmpresaId} AND CC.EstabelecimentoID = {filtro.EstabelecimentoId}
	                                    {filterByDate} ");

            // SqlQuery maps columns to properties by name and returns objects the context does not
            // track.
            return context.Database.SqlQuery<CotacaoCompraViewModel>(query).ToList();
        }

        /// <summary>
        /// Validates a posted quotation graph and either creates it or merges it into the stored
        /// one. The graph is the quotation plus its items, each item's supplier rows and the
        /// quotation-level supplier list. All of it runs in one transaction, so any validation or
        /// save failure leaves the database unchanged.
        /// </summary>
        public void Salvar(CotacaoCompra cotacao, Usuario usuario)
        {
            // Every check and write below shares this transaction. A Commit that is never reached
            // lets disposal roll everything back.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacaoRep = new AutorizacaoRepository(context);

                    // Header checks run before any item is examined. A Validade equal to
                    // DateTime.MinValue is the default of an unset date, so it is treated as
                    // missing.
                    if (cotacao.ResponsavelID == 0)
                        throw new Exception("Campo Responsável Obrigatório");

                    if (cotacao.SetorID == 0)
                        throw new Exception("Campo Setor Obrigatório");

                    if (cotacao.Validade == DateTime.MinValue)
                        throw new Exception("Campo Validade Obrigatório");

                    var itemRepository = new ItemRepository(context);

                    // Each posted item must refer to an Item that exists for the user's company
                    // and must have a MedidaID. The item's name is fetched first so the error
                    // messages can name the product.
                    foreach (var item in cotacao.CotacaoCompraItem)
                    {
                        Item itemValidar = itemRepository.ObterPorIdDetachado(item.ItemID, usuario.EmpresaID);
                        if (itemValidar == null)
                            throw new Exception("Produto não encontrado");

                        if (item.MedidaID == 0)
                            throw new Exception(string.Format("Campo Medida Obrigatório, produto {0}", itemValidar.Nome));

                        // For Tipo 1 every item needs at least one supplier row; other types may
                        // have items with no suppliers.
                        if (cotacao.Tipo == 1 && !item.CotacaoCompraItemFornecedor.Any())
                            throw new Exception(string.Format("Produto {0} não contêm nenhum Fornecedor vinculado", itemValidar.Nome));

                        // A supplier row with PessoaID 0 is rejected, so every supplier added to
                        // the header list below is a real person ID.
                        if (item.CotacaoCompraItemFornecedor.Any(x => x.PessoaID == 0))
                            throw new Exception(string.Format("O Fornecedor do Produto {0} não está selecionado", itemValidar.Nome));

                        // Makes the header supplier list a superset of every supplier used on any
                        // item by adding a CotacaoCompraFornecedor with ID 0 for each one missing.
                        // The edit branch later relies on this when it reconciles
                        // entity.CotacaoCompraFornecedor.
                        foreach (var itemFornecedor in item.CotacaoCompraItemFornecedor)
                        {
                            var fornecedor = cotacao.CotacaoCompraFornecedor.FirstOrDefault(x => x.PessoaID == itemFornecedor.PessoaID);
                            if (fornecedor == null)
                            {
                                fornecedor = new CotacaoCompraFornecedor();
                                fornecedor.PessoaID = itemFornecedor.PessoaID;
                                cotacao.CotacaoCompraFornecedor.Add(fornecedor);
                            }
                        }
                    }

                    var solRepository = new SolicitacaoCompraRepository(context);

                    // An ID of 0 selects creation; any other ID is merged into the stored
                    // quotation.
                    if (cotacao.ID == 0)
                    {
                        if (!autorizacaoRep.Autorizar(usuario.GrupoPermissaoID, "/Estoque/CotacaoCompra/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Company, establishment and requester always come from the logged-in
                        // user, never from the posted data. PessoaID.Value throws if the user has
                        // no linked person.
                        cotacao.EmpresaID = usuario.EmpresaID;
                        cotacao.EstabelecimentoID = usuario.EstabelecimentoID;
                        cotacao.SolicitanteID = usuario.PessoaID.Value;
                        // The code is taken just before insertion inside the same transaction; see
                        // ObterProximoCodigo for how it is derived.
                        cotacao.Codigo = ObterProximoCodigo(usuario.EmpresaID, usuario.EstabelecimentoID).ToString();
                        // Persisting the new graph is left to Novo. This branch makes no
                        // SaveChanges call of its own before the commit below.
                        Novo(cotacao, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRep.Autorizar(usuario.GrupoPermissaoID, "/Estoque/CotacaoCompra/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Loads the tracked stored quotation limited to the user's company. Only
                        // the header fields listed next are copied; Tipo, Codigo, Situacao and the
                        // owner fields keep their stored values.
                        var entity = ObterPorId(usuario.EmpresaID, cotacao.ID);
                        entity.Observacao = cotacao.Observacao;
                        entity.Validade = cotacao.Validade;
                        entity.ResponsavelID = cotacao.ResponsavelID;
                        entity.SetorID = cotacao.SetorID;
                        entity.TotalCustoAtual = cotacao.TotalCustoAtual;
                        entity.TotalCustoIdeal = cotacao.TotalCustoIdeal;
                        entity.AprovadoID = cotacao.AprovadoID;

                        // Deletes stored items whose ID no longer appears in the posted list. The
                        // loop walks from the end so ElementAt(i) still points at an unvisited
                        // entry if removing an item shrinks the collection.
                        for (int i = entity.CotacaoCompraItem.Count - 1; i >= 0; i--)
                        {
                            if (cotacao.CotacaoCompraItem.All(x => x.ID != entity.CotacaoCompraItem.ElementAt(i).ID))
                            {
                                var item = entity.CotacaoCompraItem.ElementAt(i);
                                context.CotacaoCompraItem.Remove(item);
                            }
                        }

                        // Upserts each posted item. ID 0 creates a new CotacaoCompraItem. A
                        // non-zero ID updates the matching stored item. A non-zero ID that matches
                        // no stored item returns null and is skipped.
                        foreach (var i in cotacao.CotacaoCompraItem)
                        {
                            var cotacaoItem = i.ID == 0 ? new CotacaoCompraItem() : entity.CotacaoCompraItem.FirstOrDefault(x => x.ID == i.ID);
                            if (cotacaoItem != null)
                            {
                                cotacaoItem.CotacaoCompraID = entity.ID;
                                cotacaoItem.ItemID = i.ItemID;
                                cotacaoItem.Fator = i.Fator;
                                cotacaoItem.MedidaID = i.MedidaID;
                                cotacaoItem.CustoAtual = i.CustoAtual;
                                cotacaoItem.CustoIdeal = i.CustoIdeal;
                                cotacaoItem.Quantidade = i.Quantidade;
                                cotacaoItem.Observacao = i.Observacao;

                                // Same backward delete pass as for items, one level down. It
                                // removes the item's stored supplier rows that are absent from the
                                // posted item.
                                for (int j = cotacaoItem.CotacaoCompraItemFornecedor.Count - 1; j >= 0; j--)
                                {
                                    if (i.CotacaoCompraItemFornecedor.All(x => x.ID != cotacaoItem.CotacaoCompraItemFornecedor.ElementAt(j).ID))
                                    {
                                        var itemFornecedor = cotacaoItem.CotacaoCompraItemFornecedor.ElementAt(j);
                                        context.CotacaoCompraItemFornecedor.Remove(itemFornecedor);
                                    }
                                }

                                foreach (var itemFornecedor in i.CotacaoCompraItemFornecedor)
                                {
                                    // Supplier rows follow the item rule: ID 0 creates, a known ID
                                    // updates, and an unknown ID is skipped. For a new item
                                    // cotacaoItem.ID is still 0 here, and the link comes from
                                    // adding the row to the item's collection.
                                    var itemFor = itemFornecedor.ID == 0 ? new CotacaoCompraItemFornecedor() : cotacaoItem.CotacaoCompraItemFornecedor.FirstOrDefault(x => x.ID == itemFornecedor.ID);
                                    if (itemFor != null)
                                    {
                                        itemFor.CotacaoCompraItemID = cotacaoItem.ID;
                                        itemFor.PessoaID = itemFornecedor.PessoaID;
                                        itemFor.PrazoDias = itemFornecedor.PrazoDias;
                                        itemFor.Preco = itemFornecedor.Preco;
                                        itemFor.Quantidade = itemFornecedor.Quantidade;
                                        itemFor.ValidadePreco = itemFornecedor.ValidadePreco;

                                        if (itemFornecedor.ID == 0)
                                        {
                                            cotacaoItem.CotacaoCompraItemFornecedor.Add(itemFor);
                                        }
                                    }
                                }

                                // New items are attached only after their fields and supplier rows
                                // are filled, so the whole new subtree is added to the stored
                                // quotation in one step.
                                if (i.ID == 0)
                                {
                                    entity.CotacaoCompraItem.Add(cotacaoItem);
                                }
                            }
                        }

                        // Header suppliers are reconciled by PessoaID rather than by ID. A
                        // supplier removed from every item is also gone from the posted header
                        // list rebuilt above, so it is deleted here.
                        for (int i = entity.CotacaoCompraFornecedor.Count - 1; i >= 0; i--)
                        {
                            if (cotacao.CotacaoCompraFornecedor.All(x => x.PessoaID != entity.CotacaoCompraFornecedor.ElementAt(i).PessoaID))
                            {
                                var fornecedor = entity.CotacaoCompraFornecedor.ElementAt(i);
                                context.CotacaoCompraFornecedor.Remove(fornecedor);
                            }
                        }

                        // Adds a stored header supplier for each posted PessoaID not yet present.
                        // It is added only when the posted entry has ID 0, which covers the
                        // entries created by the loop near the start of this method.
                        foreach (var i in cotacao.CotacaoCompraFornecedor)
                        {
                            var fornecedor = entity.CotacaoCompraFornecedor.FirstOrDefault(x => x.PessoaID == i.PessoaID);
                            if (fornecedor == null)
                            {
                                fornecedor = new CotacaoCompraFornecedor();
                                fornecedor.CotacaoCompraID = entity.ID;
                                fornecedor.PessoaID = i.PessoaID;

                                if (i.ID == 0)
                                {
                                    entity.CotacaoCompraFornecedor.Add(fornecedor);
                                }
                            }
                        }

                        // The edit branch saves through the SaveChanges overload that takes the
                        // user; the commit below then makes it permanent.
                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The original exception is not kept as InnerException. Callers receive only
                    // the message text produced by Infra.Resource.InnerException.Exception, and
                    // the uncommitted transaction is rolled back on disposal.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Cancels a batch of quotations in one transaction. If any selected quotation is already
        /// Cancelado, Aprovado, Rejeitado or Finalizado, none of them changes. Returns true on
        /// success and throws otherwise.
        /// </summary>
        public bool Cancelar(string[] ids, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Estoque/CotacaoCompra/Cancelar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // IDs arrive as strings and are matched against the string form of each ID
                    // within the user's company. Unknown IDs, duplicates and IDs of other
                    // companies are ignored as long as at least one matches.
                    var cotacoes = context.CotacaoCompra.Where(x => ids.Contains(x.ID.ToString()) && x.EmpresaID == usuario.EmpresaID);

                    if (cotacoes == null || !cotacoes.Any())
                        throw new Exception("Nenhuma Cotação de Compra encontrado");

                    // The query is not materialized, so each Any below and the loop after them run
                    // their own database query against the same filter.
                    if (cotacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Cancelado))
                        throw new Exception("Existe Cotação de Compra Cancelados");

                    if (cotacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Aprovado))
                        throw new Exception("Existe Cotação de Compra Aprovados");

                    if (cotacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Rejeitado))
                        throw new Exception("Existe Cotação de Compra Rejeitados");

                    if (cotacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Finalizado))
                        throw new Exception("Existe Cotação de Compra Finalizados");


                    // Save runs once per quotation, but the surrounding transaction keeps the
                    // batch all-or-nothing until Commit.
                    foreach (var cotacao in cotacoes)
                    {
                        cotacao.Situacao = (byte)Enumerador.Estoque.CotacaoCompraSituacao.Cancelado;
                        context.Save();
                    }

                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Approves a single quotation. Only a quotation in none of the four blocking states can be
        /// approved, and the approving user's person is recorded in AprovadoID.
        /// </summary>
        public bool Aprovar(long id, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Estoque/CotacaoCompra/Aprovar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    var cotacao = ObterPorId(usuario.EmpresaID, id);

                    if (cotacao == null)
                        throw new Exception("Nenhuma Cotação de Compra encontrado");

                    // Each terminal or already-decided state has its own message. A quotation that
                    // is already Enviado is not blocked by these checks.
                    if (cotacao.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Cancelado)
                        throw new Exception("Cotação de Compra Cancelada");

                    if (cotacao.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Aprovado)
                        throw new Exception("Existe Cotação de Compra Aprovado");

                    if (cotacao.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Rejeitado)
                        throw new Exception("Existe Cotação de Compra Rejeitado");

                    if (cotacao.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Finalizado)
                        throw new Exception("Existe Cotação de Compra Finalizado");

                    // PessoaID.Value throws if the user has no linked person, which aborts the
                    // approval before Save.
                    cotacao.Situacao = (byte)Enumerador.Estoque.CotacaoCompraSituacao.Aprovado;
                    cotacao.AprovadoID = usuario.PessoaID.Value;

                    context.Save();

                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Rejects a batch of quotations. Lookup, state checks and all-or-nothing behaviour are the
        /// same as in Cancelar; only the permission route and the target state differ.
        /// </summary>
        public bool Rejeitar(string[] ids, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Estoque/CotacaoCompra/Rejeitar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // Matching by string ID within the user's company, as in Cancelar; at least
                    // one match is required.
                    var cotacoes = context.CotacaoCompra.Where(x => ids.Contains(x.ID.ToString()) && x.EmpresaID == usuario.EmpresaID);

                    if (cotacoes == null || !cotacoes.Any())
                        throw new Exception("Nenhum Cotação de Compra encontrado");

                    if (cotacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Cancelado))
                        throw new Exception("Existe Cotação de Compra Cancelado");

                    if (cotacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Aprovado))
                        throw new Exception("Existe Cotação de Compra Aprovado");

                    if (cotacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Rejeitado))
                        throw new Exception("Existe Cotação de Compra Rejeitado");

                    if (cotacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Finalizado))
                        throw new Exception("Existe Cotação de Compra Finalizado");

                    // Every matched quotation is moved to Rejeitado; the transaction commits only
                    // after all have been saved.
                    foreach (var cotacao in cotacoes)
                    {
                        cotacao.Situacao = (byte)Enumerador.Estoque.CotacaoCompraSituacao.Rejeitado;
                        context.Save();
                    }

                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Moves a quotation to Enviado by hand without sending anything. Unlike the transactional
        /// methods it never throws: every failure, including a denied permission, comes back as
        /// GenericSimpleResult with Success false and a Message.
        /// </summary>
        public GenericSimpleResult IniciarManualmente(long id, Usuario usuario)
        {
            var retorno = new GenericSimpleResult();
            try
            {
                AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                // A permission failure is thrown and then caught at the end of the method, so it
                // also reaches the caller as Message text.
                if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Estoque/CotacaoCompra/Iniciar"))
                    throw new Exception("Atenção: Você não tem autorização para esta ação");

                var cotacao = context.CotacaoCompra.FirstOrDefault(x => x.ID == id && x.EmpresaID == usuario.EmpresaID);

                if (cotacao == null || cotacao.EmpresaID != usuario.EmpresaID)
                {
                    retorno.Message = "Nenhum Cotação de Compra encontrado";
                    return retorno;
                }

                // Cancelado, Rejeitado and Finalizado are blocked. Aprovado and Enviado are not,
                // so an approved quotation can be started and an already started one stays
                // Enviado.
                if (cotacao.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Cancelado)
                {
                    retorno.Message = "Existe Cotação de Compra Cancelado";
                    return retorno;
                }

                if (cotacao.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Rejeitado)
                {
                    retorno.Message = "Existe Cotação de Compra Rejeitado";
                    return retorno;
                }

                if (cotacao.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Finalizado)
                {
                    retorno.Message = "Existe Cotação de Compra Finalizado";
                    return retorno;
                }

                cotacao.Situacao = (byte)Enumerador.Estoque.CotacaoCompraSituacao.Enviado;
                // Saved through SaveChangesBasic with no explicit transaction; Success is set only
                // after the save returns.
                context.SaveChangesBasic();

                retorno.Success = true;
                return retorno;
            }
            catch (Exception ex)
            {
                // Any exception, from the permission check to the save, is reduced to its message
                // text.
                retorno.Message = Infra.Resource.InnerException.Exception(ex);
                return retorno;
            }
        }

        /// <summary>
        /// E-mails one supplier the quotation together with a portal link, at most once per
        /// supplier. On success it marks the supplier link as notified and moves the quotation to
        /// Enviado. Sending requires the approval permission route.
        /// </summary>
        public bool EnviarEmail(long id, long fornecedorId, string email, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Estoque/CotacaoCompra/Aprovar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    var cotacao = ObterPorId(usuario.EmpresaID, id);
                    if (cotacao == null)
                        throw new Exception("Nenhuma Cotação de Compra encontrado");

                    // Only Aprovado or Enviado quotations can be sent, so further suppliers can
                    // still be added after a first send.
                    if (cotacao.Situacao != (byte)Enumerador.Estoque.CotacaoCompraSituacao.Aprovado && cotacao.Situacao != (byte)Enumerador.Estoque.CotacaoCompraSituacao.Enviado)
                        throw new Exception("A Cotação de Compra não está mais com situação Aprovado");

                    var pessoa = context.Pessoa.FirstOrDefault(x => x.EmpresaID == usuario.EmpresaID && x.ID == fornecedorId);
                    if (pessoa == null)
                        throw new Exception("Participante não encontrado");

                    // Reuses the supplier's existing link on this quotation or builds a new one
                    // with a fresh GUID. The GUID is what the portal link carries and what
                    // ObterFornecedorPorGuid later resolves.
                    var fornecedor = cotacao.CotacaoCompraFornecedor.FirstOrDefault(x => x.PessoaID == fornecedorId);
                    if (fornecedor == null)
                    {
                        fornecedor = new CotacaoCompraFornecedor();
                        fornecedor.PessoaID = fornecedorId;
                        fornecedor.GUID = Guid.NewGuid();
                    }

                    // EmailCotacao is a once-only guard shared with EnviarWhatsapp. If either path
                    // has already set it for this supplier, the else branch below throws.
                    if (!fornecedor.EmailCotacao)
                    {
                        var painelControleRepository = new PainelControleRepository(context);

                        // Loads e-mail template number 55 for the company. GetModeloCotacaoCompra
                        // then fills it with the quotation, the establishment and the company logo
                        // URL.
                        string modeloEmailContent = painelControleRepository.GetModeloEmail(55, usuario);

                        var ModeloEmailRepository = new ModeloEmailRepository(context);

                        var empRepo = new EmpresaRepository(context);
                        string logoUrl = empRepo.GetUrlLogo(usuario.Empresa.Logo, usuario.EmpresaID);
                        modeloEmailContent = ModeloEmailRepository.GetModeloCotacaoCompra(modeloEmailContent, cotacao, usuario.Estabelecimento, logoUrl);
                        modeloEmailContent += "<br /><br /><br />";

                        // A fixed base address is used unless the company's PainelControleGeral
                        // supplies a SistemaUrl. The portal path is appended directly, so a
                        // configured SistemaUrl needs its trailing slash.
                        string sistemaUrl = "https://app.lanrovia.com.br/";
                        PainelControle painelControle = painelControleRepository.ObterPorEmpresa(usuario.EmpresaID);

                        if (painelControle != null && painelControle.PainelControleGeral != null)
                        {
                            sistemaUrl = painelControle.PainelControleGeral.SistemaUrl;
                        }

                        // The link's id parameter is the supplier link GUID and the company GUID
                        // joined by '|'.
                        sistemaUrl += String.Format("Portal/CotacaoCompra?id={0}|{1}", fornecedor.GUID.ToString(), usuario.Empresa.GUID.ToString());

                        modeloEmailContent += String.Format("<a href='{0}' target='_blank'> Clique aqui para abrir a cotação de compra...</a>", sistemaUrl);

                        // The message goes out before anything is saved. If Save or Commit fails
                        // afterwards, the flag and state roll back but the e-mail has already been
                        // sent.
                        painelControleRepository.EnviarEmail(email, "Cotação", modeloEmailContent, usuario, null);

                        // Setting both values only after the send means a failed send leaves the
                        // supplier unflagged and the state unchanged.
                        fornecedor.EmailCotacao = true;
                        cotacao.Situacao = (byte)Enumerador.Estoque.CotacaoCompraSituacao.Enviado;
                    }
                    else
                    {
                        throw new Exception("Já foi enviado email com a cotação para este fornecedor");
                    }

                    // A newly built supplier link is attached only now, so it is stored only when
                    // an e-mail was actually sent.
                    if (fornecedor.ID == 0)
                        cotacao.CotacaoCompraFornecedor.Add(fornecedor);

                    context.Save();

                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends one supplier the portal link by WhatsApp through BWSService and reports the
        /// outcome as GenericSimpleResult instead of throwing. It runs without a transaction and,
        /// unlike EnviarEmail, does not refuse a supplier that was already notified.
        /// </summary>
        public GenericSimpleResult EnviarWhatsapp(long id, long fornecedorId, string whatsapp, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();
            try
            {
                var cotacao = ObterPorId(usuario.EmpresaID, id);
                if (cotacao == null)
                {
                    retorno.Message = "Nenhuma Cotação de Compra encontrado";
                    return retorno;
                }

                // Same state rule as EnviarEmail: only Aprovado or Enviado quotations accept a
                // send.
                if (cotacao.Situacao != (byte)Enumerador.Estoque.CotacaoCompraSituacao.Aprovado && cotacao.Situacao != (byte)Enumerador.Estoque.CotacaoCompraSituacao.Enviado)
                {
                    retorno.Message = "A Cotação de Compra não está mais com situação Aprovado";
                    return retorno;
                }

                var pessoa = context.Pessoa.FirstOrDefault(x => x.EmpresaID == usuario.EmpresaID && x.ID == fornecedorId);
                if (pessoa == null)
                {
                    retorno.Message = "Participante não encontrado";
                    return retorno;
                }

                // A new supplier link gets its own GUID and Inclusao/Edicao timestamps here. It is
                // attached to the quotation only after the message has been sent.
                var fornecedor = cotacao.CotacaoCompraFornecedor.FirstOrDefault(x => x.PessoaID == fornecedorId);
                if (fornecedor == null)
                {
                    fornecedor = new CotacaoCompraFornecedor();
                    fornecedor.PessoaID = fornecedorId;
                    fornecedor.GUID = Guid.NewGuid();
                    fornecedor.Inclusao = DateTime.Now;
                    fornecedor.Edicao = DateTime.Now;
                }

                var painelControleRepository = new PainelControleRepository(context);

                string sistemaUrl = "https://app.lanrovia.com.br/";
                PainelControle painelControle = painelControleRepository.ObterPorEmpresa(usuario.EmpresaID);

                if (painelControle != null && painelControle.PainelControleGeral != null)
                {
                    sistemaUrl = painelControle.PainelControleGeral.SistemaUrl;
                }

                // Builds the same portal link as EnviarEmail: base URL, then the supplier GUID and
                // the company GUID separated by '|'.
                sistemaUrl += String.Format("Portal/CotacaoCompra?id={0}|{1}", fornecedor.GUID.ToString(), usuario.Empresa.GUID.ToString());

                string instanceUrl = "http://203.0.113.10:3020";
                string instanceKey = "YOUR_BWS_INSTANCE_KEY";

                // A BWS WhatsApp setup for the company is preferred, then any BWS WhatsApp setup.
                // Either kind may be tied to this establishment or to none.
                var mensageria = context.Mensageria.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == (byte)Enumerador.Configuracao.MensageriaTipo.Whatsapp && f.Integrador == (byte)Enumerador.Configuracao.MensageriaIntegrador.BWS && f.Modelo == (byte)Enumerador.Configuracao.MensageriaIntegrador.BWS && (f.EstabelecimentoID == null || f.EstabelecimentoID.Value == usuario.EstabelecimentoID));
                // When a matching setup is found, its Url replaces the default instance address.
                // Its stored Token is decoded through Cryptography.Decodificar into the instance
                // key; without a setup the defaults above are used.
                if (mensageria != null)
                {
                    instanceUrl = mensageria.Url;
                    instanceKey = Cryptography.Decodificar(mensageria.Token);
                }
                else
                {
                    mensageria = context.Mensageria.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == (byte)Enumerador.Configuracao.MensageriaTipo.Whatsapp && f.Integrador == (byte)Enumerador.Configuracao.MensageriaIntegrador.BWS && (f.EstabelecimentoID == null || f.EstabelecimentoID.Value == usuario.EstabelecimentoID));
                    if (mensageria != null)
                    {
                        instanceUrl = mensageria.Url;
                        instanceKey = Cryptography.Decodificar(mensageria.Token);
                    }
                }

                BWSService bwsService = new BWSService();

                // The asterisks around the company name are WhatsApp bold markup. The supplier is
                // greeted by ApelidoOuNome, and the message ends with the portal link.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("*" + usuario.Empresa.Nome + "*");
                sb.AppendLine("");
                sb.AppendLine("Olá " + pessoa.ApelidoOuNome);
                sb.AppendLine("Venho por meio desta solicitar orçamento. Segue o link " + sistemaUrl + " para ser preenchido.");

                // A failed send returns at once with the service's message, so nothing below runs
                // and nothing is saved.
                var result = bwsService.EnviarMensagem(instanceUrl, instanceKey, whatsapp, sb.ToString());
                if (!result.Success)
                {
                    retorno.Message = "Whatsapp não enviado, erro: " + result.Message;
                    return retorno;
                }

                // Sets the same EmailCotacao flag as the e-mail path, so a later EnviarEmail for
                // this supplier on this quotation will refuse to send.
                fornecedor.EmailCotacao = true;
                cotacao.Situacao = (byte)Enumerador.Estoque.CotacaoCompraSituacao.Enviado;

                if (fornecedor.ID == 0)
                    cotacao.CotacaoCompraFornecedor.Add(fornecedor);

                // Saved through SaveChangesBasic; any exception from here or earlier becomes the
                // Message of the returned result.
                context.SaveChangesBasic();

                retorno.Success = true;
                return retorno;
            }
            catch (Exception ex)
            {
                retorno.Message = Infra.Resource.InnerException.Exception(ex);
                return retorno;
            }
        }

        /// <summary>
        /// Resolves a supplier link from the GUID carried in the portal URL. The lookup uses the
        /// GUID alone, with no company filter.
        /// </summary>
        public CotacaoCompraFornecedor ObterFornecedorPorGuid(Guid guid)
        {
            return context.CotacaoCompraFornecedor.FirstOrDefault(x => x.GUID == guid);
        }

        /// <summary>
        /// Stores the prices a supplier entered through the portal, identified by the supplier link
        /// GUID in FornecedorGUID. After committing it can send a WhatsApp notice to the numbers
        /// configured for the company.
        /// </summary>
        public void SalvarPorFornecedor(CotacaoCompra cotacao)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Guid.Parse throws FormatException on a malformed value, which the catch
                    // turns into the rethrown message. The parsed value is kept in the posted
                    // object's GUID property for the lookup.
                    cotacao.GUID = Guid.Parse(cotacao.FornecedorGUID);

                    var cotacaoCompraFornecedor = ObterFornecedorPorGuid(cotacao.GUID);
                    // A quotation of Tipo Estoque is refused with the same message as a missing
                    // one, so the portal cannot reach it.
                    if (cotacaoCompraFornecedor == null || cotacaoCompraFornecedor.CotacaoCompra.Tipo == (byte)Enumerador.Estoque.CotacaoCompraTipo.Estoque)
                        throw new Exception("Não encontrado nenhuma cotação");

                    if (cotacaoCompraFornecedor.CotacaoCompra.Situacao != (byte)Enumerador.Estoque.CotacaoCompraSituacao.Aprovado && cotacaoCompraFornecedor.CotacaoCompra.Situacao != (byte)Enumerador.Estoque.CotacaoCompraSituacao.Enviado)
                        throw new Exception("Cotação de Compra não se encontra mais aberta");

                    // Finalizar can only set the supplier's Finalizado flag to true; leaving it
                    // false never clears an earlier finalization.
                    if (cotacao.Finalizar)
                    {
                        cotacaoCompraFornecedor.Finalizado = true;
                    }

                    cotacaoCompraFornecedor.FormaPagamento = cotacao.FormaPagamento;
                    cotacaoCompraFornecedor.Observacao = cotacao.Observacao;

                    // Walks the stored items and updates only those where this supplier has a
                    // price row. Posted items are matched by item GUID, not by ID, and posted
                    // items without a match are ignored.
                    foreach (var cotacaoCompraItem in cotacaoCompraFornecedor.CotacaoCompra.CotacaoCompraItem)
                    {
                        var itemFornecedor = cotacaoCompraItem.CotacaoCompraItemFornecedor.FirstOrDefault(x => x.PessoaID == cotacaoCompraFornecedor.PessoaID);
                        if (itemFornecedor != null)
                        {
                            var itemPost = cotacao.CotacaoCompraItem.FirstOrDefault(x => x.GUID == cotacaoCompraItem.GUID);
                            if (itemPost != null)
                            {
                                itemFornecedor.Preco = itemPost.PrecoFornecedor;
                                itemFornecedor.Quantidade = itemPost.QuantidadeFornecedor;
                                itemFornecedor.PrazoDias = itemPost.PrazoDias;
                                itemFornecedor.ValidadePreco = itemPost.Validade;
                            }
                        }
                    }

                    context.Save();

                    // The data is committed before notification starts. If a later send throws,
                    // the catch still rethrows to the caller even though the prices are already
                    // saved.
                    transaction.Commit();

                    // Notification runs only when the company's PainelControleMovimentacao exists,
                    // the send option is true and the number list is not empty.
                    var painelControle = context.PainelControle.FirstOrDefault(f => f.EmpresaID == cotacaoCompraFornecedor.CotacaoCompra.EmpresaID);
                    if (painelControle != null && painelControle.PainelControleMovimentacao != null)
                    {
                        if (painelControle.PainelControleMovimentacao.EstoquePortalFornecedorEnviarNotificacao.HasValue)
                        {
                            if (painelControle.PainelControleMovimentacao.EstoquePortalFornecedorEnviarNotificacao.Value && !String.IsNullOrEmpty(painelControle.PainelControleMovimentacao.EstoquePortalFornecedorEnviarNotificacaoNumeros))
                            {
                                string instanceUrl = "http://203.0.113.10:3020";
                                string instanceKey = "YOUR_BWS_INSTANCE_KEY";

                                BWSService bwsService = new BWSService();

                                // Numbers are separated by ';' and each gets the same message.
                                // This path uses the fixed instance address and key, not a
                                // Mensageria lookup, and ignores the send results.
                                var number = painelControle.PainelControleMovimentacao.EstoquePortalFornecedorEnviarNotificacaoNumeros.Split(';');
                                string text = "Fornecedor *" + cotacaoCompraFornecedor.Pessoa.ApelidoOuNome + "* acaba de alterar a cotação de compra de nº *" + cotacaoCompraFornecedor.CotacaoCompra.Codigo + "*";
                                if (cotacao.Finalizar)
                                {
                                    text = "Fornecedor *" + cotacaoCompraFornecedor.Pessoa.ApelidoOuNome + "* acaba de finalizar a cotação de compra de nº *" + cotacaoCompraFornecedor.CotacaoCompra.Codigo + "*";
                                }

                                foreach (var num in number)
                                {
                                    bwsService.EnviarMensagem(instanceUrl, instanceKey, num, text);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Records which supplier wins each item and can finalize the quotation. All item lookups
        /// must succeed, or the whole change rolls back.
        /// </summary>
        public void SalvarCompararPreco(CotacaoCompraCompararPrecoViewModel model, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var cotacao = ObterPorId(usuario.EmpresaID, model.ID);
                    if (cotacao == null)
                        throw new Exception("Não encontrado nenhuma cotação");

                    if (cotacao.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Rejeitado)
                        throw new Exception("Cotação de Compra se encontra rejeitado");

                    if (cotacao.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Finalizado)
                        throw new Exception("Cotação de Compra se encontra finalizado");

                    // Each entry's ItemID is compared with CotacaoCompraItem.ID, the quotation
                    // line, not with the product's Item ID.
                    foreach (var item in model.Itens)
                    {
                        var cotacaoCompraItem = cotacao.CotacaoCompraItem.FirstOrDefault(x => x.ID == item.ItemID);
                        if (cotacaoCompraItem == null)
                            throw new Exception("Cotação/Item de Compra não encontrado");

                        // All suppliers of the line are unchosen first, so after the next step
                        // exactly one row per posted line has Escolhido true.
                        foreach (var itemCotacao in cotacaoCompraItem.CotacaoCompraItemFornecedor)
                        {
                            itemCotacao.Escolhido = false;
                        }

                        var itemFornecedor = cotacaoCompraItem.CotacaoCompraItemFornecedor.FirstOrDefault(x => x.PessoaID == item.PessoaID);
                        if (itemFornecedor == null)
                            throw new Exception("Cotação/Fornecedor de Compra não encontrado");

                        itemFornecedor.Escolhido = true;
                    }

                    // Finalizado is the state CriarPedidoFornecedor requires before it will build
                    // an order.
                    if (model.Finalizar)
                    {
                        cotacao.Situacao = (byte)Enumerador.Estoque.CotacaoCompraSituacao.Finalizado;
                    }

                    context.Save();
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates one purchase order for one supplier from a finalized quotation. It contains only
        /// the lines where that supplier was chosen. A second call for the same quotation and
        /// supplier does nothing.
        /// </summary>
        public void CriarPedidoFornecedor(string guidFornecedor, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var guid = Guid.Parse(guidFornecedor);
                    // The supplier link is found by GUID and limited to the user's company through
                    // its quotation.
                    var cotacaoCompraFornecedor = context.CotacaoCompraFornecedor.FirstOrDefault(x => x.CotacaoCompra.EmpresaID == usuario.EmpresaID && x.GUID == guid);
                    if (cotacaoCompraFornecedor == null)
                        throw new Exception("Não encontrado nenhuma cotação");

                    if (cotacaoCompraFornecedor.CotacaoCompra.Situacao != (byte)Enumerador.Estoque.CotacaoCompraSituacao.Finalizado)
                        throw new Exception("Cotação de Compra não se encontra finalizado");

                    // An existing order for this quotation and supplier makes the method return
                    // quietly. Nothing has been written, so disposing the uncommitted transaction
                    // changes nothing.
                    if (context.PedidoCompra.FirstOrDefault(x => x.EmpresaID == usuario.EmpresaID && x.CotacaoCompraID != null && x.CotacaoCompraID.Value == cotacaoCompraFornecedor.CotacaoCompraID && x.PessoaID == cotacaoCompraFornecedor.PessoaID) != null)
                        return;

                    // Keeps only the lines where this supplier's row is flagged Escolhido by
                    // SalvarCompararPreco; a supplier that won no line gets an error.
                    var itensFornecedor = cotacaoCompraFornecedor.CotacaoCompra.CotacaoCompraItem.Where(y => y.CotacaoCompraItemFornecedor.Any(z => z.PessoaID == cotacaoCompraFornecedor.PessoaID && z.Escolhido));
                    if (!itensFornecedor.Any())
                        throw new Exception("Nenhum item para esse fornecedor foi encontrado");

                    var pedido = new PedidoCompra();
                    pedido.EmpresaID = cotacaoCompraFornecedor.CotacaoCompra.EmpresaID;
                    pedido.EstabelecimentoID = cotacaoCompraFornecedor.CotacaoCompra.EstabelecimentoID;
                    pedido.PessoaID = cotacaoCompraFornecedor.PessoaID;
                    pedido.CotacaoCompraID = cotacaoCompraFornecedor.CotacaoCompraID;
                    pedido.Observacao = cotacaoCompraFornecedor.CotacaoCompra.Observacao;
                    pedido.SetorID = cotacaoCompraFornecedor.CotacaoCompra.SetorID;
                    pedido.Emissao = DateTime.Now;
                    // The order starts in the byte value of CotacaoCompraSituacao.Aprovado, with
                    // the current user as both requester and approver.
                    pedido.Situacao = (byte)Enumerador.Estoque.CotacaoCompraSituacao.Aprovado;
                    pedido.SolicitanteID = usuario.PessoaID.Value;
                    pedido.AprovadoID = usuario.PessoaID.Value;

                    var pedidoCompraRepository = new PedidoCompraRepository(context);
                    // The order code comes from PedidoCompraRepository's own sequence for the
                    // user's company and establishment.
                    pedido.Codigo = pedidoCompraRepository.ObterProximoCodigo(usuario.EmpresaID, usuario.EstabelecimentoID).ToString();

                    foreach (var item in itensFornecedor)
                    {
                        var pedidoItem = new PedidoCompraItem();
                        pedidoItem.ItemID = item.ItemID;
                        pedidoItem.Fator = item.Fator;
                        pedidoItem.MedidaID = item.MedidaID;
                        pedidoItem.Observacao = item.Observacao;

                        // The filter above guarantees this supplier has a row on each kept line,
                        // so itemHolder is not null.
                        var itemHolder = item.CotacaoCompraItemFornecedor.FirstOrDefault(x => x.PessoaID == cotacaoCompraFornecedor.PessoaID);
                        pedidoItem.Preco = itemHolder.Preco;
                        pedidoItem.Quantidade = itemHolder.Quantidade;
                        // The line total is unit price times quantity; a price of 12.50 with
                        // quantity 4 gives 50.00.
                        pedidoItem.PrecoTotal = pedidoItem.Preco * pedidoItem.Quantidade;
                        pedidoItem.Observacao = item.Observacao;

                        pedido.PedidoCompraItem.Add(pedidoItem);
                    }

                    // The order total is the plain sum of line totals, with nothing added or
                    // discounted.
                    pedido.SubTotal = pedido.PedidoCompraItem.Sum(x => x.PrecoTotal);
                    pedido.Total = pedido.SubTotal;

                    context.PedidoCompra.Add(pedido);
                    context.Save();

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Same lookup as ObterFornecedorPorGuid but from a string; a malformed value makes
        /// Guid.Parse throw FormatException.
        /// </summary>
        public CotacaoCompraFornecedor ObterPorFornecedor(string guidFornecedor)
        {
            var guid = Guid.Parse(guidFornecedor);
            return context.CotacaoCompraFornecedor.FirstOrDefault(x => x.GUID == guid);
        }

        /// <summary>
        /// Sets EmailPedido on a supplier link and saves without a transaction. The flag is written
        /// only if this context tracks the entity, such as one returned by ObterPorFornecedor on
        /// this repository.
        /// </summary>
        public void AtualizaEmailFornecedorPedidoCompra(CotacaoCompraFornecedor fornecedor)
        {
            fornecedor.EmailPedido = true;
            context.SaveChanges();
        }

        /// <summary>
        /// Lets the company enter supplier prices itself, grouped by supplier, then moves the
        /// quotation to Enviado. A missing supplier, line or supplier row on a line rolls back
        /// everything.
        /// </summary>
        public void SalvarPrecoPorEmpresa(CotacaoCompraCompararPrecoViewModel model, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var cotacao = ObterPorId(usuario.EmpresaID, model.ID);
                    if (cotacao == null)
                        throw new Exception("Não encontrado nenhuma cotação");

                    if (cotacao.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Rejeitado)
                        throw new Exception("Cotação de Compra se encontra rejeitado");

                    if (cotacao.Situacao == (byte)Enumerador.Estoque.CotacaoCompraSituacao.Finalizado)
                        throw new Exception("Cotação de Compra se encontra finalizado");

                    foreach (var item in model.Itens)
                    {
                        // Suppliers are matched by PessoaID on the quotation's header list.
                        var fornecedor = cotacao.CotacaoCompraFornecedor.FirstOrDefault(x => x.PessoaID == item.PessoaID);
                        if (fornecedor == null)
                            throw new Exception("Cotação/Fornecedor de Compra não encontrado");

                        // Unlike the portal path, this overwrites the supplier's Finalizado with
                        // model.Finalizar, so a false value clears an earlier finalization.
                        fornecedor.Finalizado = model.Finalizar;
                        fornecedor.FormaPagamento = item.FormaPagamento;
                        fornecedor.Observacao = item.Observacao;

                        // Nested entries identify quotation lines by CotacaoCompraItem.ID, and the
                        // supplier must already have a price row on that line.
                        foreach (var itemFornecedor in item.Itens)
                        {
                            var cotacaoItem = cotacao.CotacaoCompraItem.FirstOrDefault(x => x.ID == itemFornecedor.ID);
                            if (cotacaoItem == null)
                                throw new Exception("Cotação/Fornecedor de Compra não encontrado");

                            var itemHolder = cotacaoItem.CotacaoCompraItemFornecedor.FirstOrDefault(x => x.PessoaID == item.PessoaID);
                            if (itemHolder == null)
                                throw new Exception("Cotação/Fornecedor de Compra não encontrado");

                            itemHolder.Preco = itemFornecedor.Preco;
                            itemHolder.PrazoDias = itemFornecedor.PrazoDias;
                            itemHolder.Quantidade = itemFornecedor.Quantidade;
                            itemHolder.ValidadePreco = itemFornecedor.ValidadePreco;
                            itemHolder.Preco = itemFornecedor.Preco;
                        }
                    }

                    // The quotation ends in Enviado whatever its earlier state was, apart from the
                    // Rejeitado and Finalizado states blocked above.
                    cotacao.Situacao = (byte)Enumerador.Estoque.CotacaoCompraSituacao.Enviado;

                    context.Save();
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the lines of one quotation untracked, so changes to the returned objects are not
        /// saved.
        /// </summary>
        public List<CotacaoCompraItem> ObterPorCotacaoID(long id)
        {
            return context.CotacaoCompraItem.AsNoTracking().Where(w => w.CotacaoCompraID == id).ToList();
        }
    }
}
