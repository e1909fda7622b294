/*
 * Reads, creates and changes the status of purchase requests (SolicitacaoCompra), always scoped to
 * the caller's company and, for most reads, to its establishment. The read methods widen the given
 * dates to whole days and filter on emission, inclusion or delivery-limit date; Pesquisa does this
 * in raw SQL joined to product, unit, sector, person and purchase-order tables, while the others
 * use LINQ over the shared context. The write methods each open a transaction on the same context,
 * check the user's group permission through AutorizacaoRepository, validate company ownership,
 * then change rows and commit. Any failure rolls the transaction back and is rethrown as a plain
 * Exception built by InnerException.Exception.
 */
using Infra.Resource;
using Models;
using Models.Estoque;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Movimentacao;
using Repository.Seguranca;
using ViewModels.Estoque;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace Repository.Estoque
{
    /// <summary>
    /// All queries and saves go through the context handed to the base GenericRepository, so
    /// methods here share its change tracking and any open transaction with the other repositories
    /// built on that same context.
    /// </summary>
    public class SolicitacaoCompraRepository : GenericRepository<SolicitacaoCompra>
    {
        public SolicitacaoCompraRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns detached requests of one company and establishment whose Emissao falls on any
        /// day from inicio to fim inclusive; the time parts of both arguments are ignored.
        /// </summary>
        public List<SolicitacaoCompra> GetPeriodoPorEmissao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            // inicio is moved to the start of its day and fim to 23:59:59.997 of its day, so both
            // end days are fully included.
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            // 997 ms is used rather than 999 because SQL Server's datetime type stores time in
            // steps of about 3 ms, and .999 would round up to midnight of the next day.
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // AsNoTracking means edits to the returned entities are not picked up by a later
            // SaveChanges; CompareTo is translated to SQL >= and <= comparisons.
            var registros = context.SolicitacaoCompra.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Emissao.CompareTo(dataInicio) >= 0 && x.Emissao.CompareTo(datafim) <= 0);

            return registros.ToList();
        }

        /// <summary>
        /// Same day-widening and tenant filter as GetPeriodoPorEmissao, applied to the Inclusao
        /// date.
        /// </summary>
        public List<SolicitacaoCompra> GetPeriodoPorInclusao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            var registros = context.SolicitacaoCompra.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Inclusao.CompareTo(dataInicio) >= 0 && x.Inclusao.CompareTo(datafim) <= 0);

            return registros.ToList();
        }

        /// <summary>
        /// Same day-widening and tenant filter as GetPeriodoPorEmissao, applied to the
        /// LimiteEntrega date.
        /// </summary>
        public List<SolicitacaoCompra> GetPeriodoPorLimiteEntrega(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            var registros = context.SolicitacaoCompra.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.LimiteEntrega.CompareTo(dataInicio) >= 0 && x.LimiteEntrega.CompareTo(datafim) <= 0);

            return registros.ToList();
        }

        /// <summary>
        /// Builds a SQL WHERE tail from the filter and runs it as a raw query mapped onto
        /// SolicitacaoCompraViewModel by column name, so every alias in the SELECT must match a
        /// view-model property.
        /// </summary>
        public IEnumerable<SolicitacaoCompraViewModel> Pesquisa(SolicitacaoCompraFiltroViewModel filtro)
        {
            // Every fragment added here starts with " AND ", because it is appended after the
            // fixed EmpresaID/EstabelecimentoID conditions.
            var where = "";

            // Tipo 0 filters on Emissao, Tipo 1 on Inclusao, and any other value on LimiteEntrega.
            // Dates are written as MM/dd/yyyy literals with the same start-of-day and 23:59:59.997
            // bounds used by the LINQ methods.
            if (filtro.Tipo == 0)
                where += string.Format(" AND SC.Emissao BETWEEN '{0} 00:00:00.000' AND '{1} 23:59:59.997'", filtro.InicioDateTime.ToString("MM/dd/yyyy"), filtro.FimDateTime.ToString("MM/dd/yyyy"));
            else if (filtro.Tipo == 1)
                where += string.Format(" AND SC.Inclusao BETWEEN '{0} 00:00:00.000' AND '{1} 23:59:59.997'", filtro.InicioDateTime.ToString("MM/dd/yyyy"), filtro.FimDateTime.ToString("MM/dd/yyyy"));
            else
                where += string.Format(" AND SC.LimiteEntrega BETWEEN '{0} 00:00:00.000' AND '{1} 23:59:59.997'", filtro.InicioDateTime.ToString("MM/dd/yyyy"), filtro.FimDateTime.ToString("MM/dd/yyyy"));

            // A Situacao of 10 acts as "any status" and adds no condition; every other value is
            // matched exactly.
            if (filtro.Situacao != 10)
                where += " AND SC.Situacao = " + filtro.Situacao.ToString();

            // A zero SolicitanteID, SetorID or ItemID means "no filter" for that column.
            if (filtro.SolicitanteID != 0)
                where += " AND SC.SolicitanteID = " + filtro.SolicitanteID.ToString();

            if (filtro.SetorID != 0)
                where += " AND SC.SetorID = " + filtro.SetorID.ToString();

            if (filtro.ItemID != 0)
                where += " AND SC.ItemID = " + filtro.ItemID.ToString();

            // Setor, Item, ItemMedida and Medida are inner joins, so a request without a matching
            // sector, item, or item/unit pair is left out of the result. Requester, approver and
            // purchase order are left joins and may come back null. A request linked to several
            // PedidoCompraItem rows appears once per link.
            string sql = string.Format(@"SELECT
                                        SC.ID,
	                                    SC.Inclusao,
	                                    SC.Emissao,
										SC.LimiteEntrega,
	                                    SC.Codigo,
										P.Codigo CodigoProduto,
										P.Nome Produto,
                                        P.QuantidadeFracionada,
										SC.Quantidade,
										M.Sigla,
                                        PM.Fator,
										SC.Estoque,
										ISNULL(S.Nome, '') AS Setor,
                                        SC.Situacao,
                                        PC.Codigo CodigoPedidoCompra,
										SC.Observacao,
	                                    SO.Nome Solicitante,
										SO.Apelido SolicitanteApelido,
										AP.Nome Aprovador,
										AP.Apelido AprovadorApelido
                                    FROM
	                                    Estoque.SolicitacaoCompra SC
	                                    INNER JOIN Estoque.Setor S ON SC.SetorID = S.ID
										INNER JOIN Movimentacao.Item P ON SC.ItemID = P.ID
                                        INNER JOIN Movimentacao.ItemMedida PM ON SC.ItemID = PM.ItemID AND SC.MedidaID = PM.MedidaID
										INNER JOIN Movimentacao.Medida M ON SC.MedidaID = M.ID
										LEFT JOIN Pessoa SO ON SC.SolicitanteID = SO.ID
										LEFT JOIN Pessoa AP ON SC.AprovadoID = AP.ID
										LEFT JOIN Estoque.PedidoCompraItem PCI ON SC.ID = PCI.SolicitacaoCompraID
										LEFT JOIN Estoque.PedidoCompra PC ON PCI.PedidoCompraID = PC.ID
                                    WHERE
	                                    SC.EmpresaID = {0} AND SC.EstabelecimentoID = {1}
	                                    {2} ", filtro.EmpresaId, filtro.EstabelecimentoId, where);

            // ToList runs the query at once, so the returned sequence no longer depends on the
            // context.
            return context.Database.SqlQuery<SolicitacaoCompraViewModel>(sql).ToList();
        }

        /// <summary>
        /// Unlike Pesquisa, status and sector are always required here, while SolicitanteID 0 and
        /// CategoriaID 0 each mean "any". Tipo 1 filters on Inclusao, Tipo 2 on LimiteEntrega, and
        /// any other value on Emissao.
        /// </summary>
        public IEnumerable<SolicitacaoCompra> GetPorSituacaoPorSetor(SolicitacaoCompraFiltroViewModel filtro)
        {
            var dataInicio = new DateTime(filtro.InicioDateTime.Year, filtro.InicioDateTime.Month, filtro.InicioDateTime.Day, 0, 0, 0, 0);
            var datafim = new DateTime(filtro.FimDateTime.Year, filtro.FimDateTime.Month, filtro.FimDateTime.Day, 23, 59, 59, 997);

            // The result is a deferred query. Nothing runs until the caller enumerates it, and
            // enumerating it twice hits the database twice. A request whose item has no
            // CategoriaID only matches when CategoriaID is 0.
            if (filtro.Tipo == 1)
                return context.SolicitacaoCompra.AsNoTracking().Where(x => x.EmpresaID == filtro.EmpresaId && x.EstabelecimentoID == filtro.EstabelecimentoId && x.Situacao == filtro.Situacao && x.SetorID == filtro.SetorID && (filtro.SolicitanteID == 0 || x.SolicitanteID == filtro.SolicitanteID) &&  x.Inclusao.CompareTo(dataInicio) >= 0 && x.Inclusao.CompareTo(datafim) <= 0 && (filtro.CategoriaID == 0 || (x.Item.CategoriaID != null && x.Item.CategoriaID.Value == filtro.CategoriaID)));
            else if (filtro.Tipo == 2)
                return context.SolicitacaoCompra.AsNoTracking().Where(x => x.EmpresaID == filtro.EmpresaId && x.EstabelecimentoID == filtro.EstabelecimentoId && x.Situacao == filtro.Situacao && x.SetorID == filtro.SetorID && (filtro.SolicitanteID == 0 || x.SolicitanteID == filtro.SolicitanteID) && x.LimiteEntrega.CompareTo(dataInicio) >= 0 && x.LimiteEntrega.CompareTo(datafim) <= 0 && (filtro.CategoriaID == 0 || (x.Item.CategoriaID != null && x.Item.CategoriaID.Value == filtro.CategoriaID)));
            else
                return context.SolicitacaoCompra.AsNoTracking().Where(x => x.EmpresaID == filtro.EmpresaId && x.EstabelecimentoID == filtro.EstabelecimentoId && x.Situacao == filtro.Situacao && x.SetorID == filtro.SetorID && (filtro.SolicitanteID == 0 || x.SolicitanteID == filtro.SolicitanteID) && x.Emissao.CompareTo(dataInicio) >= 0 && x.Emissao.CompareTo(datafim) <= 0 && (filtro.CategoriaID == 0 || (x.Item.CategoriaID != null && x.Item.CategoriaID.Value == filtro.CategoriaID)));
        }

        /// <summary>
        /// Produces the next request code for a company and establishment as the largest numeric
        /// Codigo plus one, or 1 when none exist. For example, codes "7", "12" and "3" give 13.
        /// Because Codigo is a string, the maximum is taken numerically in memory and not by SQL
        /// text ordering.
        /// </summary>
        public long ObterProximoCodigo(int empresaId, long estabelecimentoId)
        {
            // ToList loads every request of the establishment before Convert.ToInt32 runs, since
            // that conversion cannot be translated to SQL. A Codigo that is not a valid Int32
            // throws here.
            var query = this.ObterTodos().Any(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId) ?
                 Convert.ToInt64(this.ObterTodos().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId).ToList().Max(x => Convert.ToInt32(x.Codigo))) : 0;

            return query + 1;
        }

        /// <summary>
        /// Creates a new request when ID is 0, otherwise edits the stored one. Each path requires
        /// its own permission path (Novo or Editar) for the user's group.
        /// </summary>
        public void Salvar(SolicitacaoCompra solicitacao, Usuario usuario)
        {
            // Everything inside runs in one transaction. If Commit is never reached, disposal
            // rolls back, so an exception anywhere leaves the database unchanged.
            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    var autRep = new AutorizacaoRepository(context);
                    // The code is computed on both paths, but the edit path copies only four
                    // fields to the stored entity, so an existing request's Codigo is not changed.
                    solicitacao.Codigo = ObterProximoCodigo(usuario.EmpresaID, usuario.EstabelecimentoID).ToString();

                    if (solicitacao.ID == 0)
                    {
                        if (!autRep.Autorizar(usuario.GrupoPermissaoID, "/Estoque/SolicitacaoCompra/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        Novo(solicitacao, usuario);
                    }
                    else
                    {
                        if (!autRep.Autorizar(usuario.GrupoPermissaoID, "/Estoque/SolicitacaoCompra/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // The lookup is filtered by EmpresaID afterwards, so an ID belonging to
                        // another company gets the same "not found" message as a missing one.
                        var solicitacaoEntidade = ObterPorId(solicitacao.ID);
                        if (solicitacaoEntidade == null || solicitacaoEntidade.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Solicitação de Compra não encontrada");

                        // Only Fator, MedidaID, Observacao and Quantidade can be changed by an
                        // edit; status, dates, sector and item stay as stored.
                        solicitacaoEntidade.Fator = solicitacao.Fator;
                        solicitacaoEntidade.MedidaID = solicitacao.MedidaID;
                        solicitacaoEntidade.Observacao = solicitacao.Observacao;
                        solicitacaoEntidade.Quantidade = solicitacao.Quantidade;

                        // The SaveChanges overload that takes the user is used, unlike the plain
                        // context.Save in the status methods.
                        context.SaveChanges(usuario);
                    }

                    trans.Commit();
                }
                catch (Exception e)
                {
                    // The original exception type is not kept. Callers receive a plain Exception
                    // whose message comes from InnerException.Exception, so they must not catch
                    // specific exception types.
                    throw new Exception(InnerException.Exception(e));
                }
                finally
                {
                    trans.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts a batch of requests in one transaction. Company, establishment, emission time,
        /// code, requester and initial status come from the user and are set here, overwriting
        /// whatever the caller passed.
        /// </summary>
        public void NovoRegistro(List<SolicitacaoCompra> solicitacoes, Usuario usuario)
        {
            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    var autRep = new AutorizacaoRepository(context);
                    if (!autRep.Autorizar(usuario.GrupoPermissaoID, "/Estoque/SolicitacaoCompra/Novo"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // A user who may also approve has their requests created already approved,
                    // with themself as approver.
                    var autAprovarComprar = autRep.Autorizar(usuario.GrupoPermissaoID, "/Estoque/SolicitacaoCompra/Aprovar");

                    // verificar se setor é da empresa
                    var setorId = solicitacoes[0].SetorID;
                    // Only the first request's sector is checked before the loop. An empty list
                    // fails here with an index error, which is rethrown through the catch below.
                    var setor = context.Setor.FirstOrDefault(f => f.ID == setorId && f.EmpresaID == usuario.EmpresaID);
                    if (setor == null)
                        throw new Exception("Atenção: Setor não encontrado");

                    if (setor.EstabelecimentoID != usuario.EstabelecimentoID)
                        throw new Exception("Atenção: Setor não faz parte do estabelecimento selecionado");

                    // verificar se todos os produtos são da empresa do usuario
                    var sequencia = 1;
                    // sequencia is 1-based and names the failing request in the error messages, so
                    // the user can tell which line of the batch was rejected.
                    foreach (var item in solicitacoes)
                    {
                        item.Emissao = DateTime.Now;
                        // A code is computed separately for each request in the batch, using the
                        // same maximum-plus-one rule as ObterProximoCodigo.
                        item.Codigo = ObterProximoCodigo(usuario.EmpresaID, usuario.EstabelecimentoID).ToString();
                        item.EmpresaID = usuario.EmpresaID;
                        item.EstabelecimentoID = usuario.EstabelecimentoID;

                        // Every request's sector is checked against both company and
                        // establishment, so a mixed batch fails on the first foreign sector and
                        // rolls back all earlier inserts.
                        if (!context.Setor.Any(f => f.ID == item.SetorID && f.EmpresaID == usuario.EmpresaID && f.EstabelecimentoID == usuario.EstabelecimentoID))
                            throw new Exception("Atenção: Setor não encontrado, sequência :" + sequencia);

                        var produto = context.Item.AsNoTracking().FirstOrDefault(x => x.ID == item.ItemID && x.EmpresaID == usuario.EmpresaID);
                        if (produto == null)
                            throw new Exception("Atenção: Produto não encontrado, sequência :" + sequencia);

                        // PessoaID must have a value. A user with no linked person makes .Value
                        // throw, and the whole batch is rolled back.
                        item.SolicitanteID = usuario.PessoaID.Value;
                        if (autAprovarComprar)
                        {
                            item.AprovadoID = usuario.PessoaID.Value;
                            item.Situacao = (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Aprovado;
                        }
                        else
                        {
                            // Without approve permission the request starts pending, with no approver.
                            item.AprovadoID = null;
                            item.Situacao = (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Aberto;
                        }

                        Novo(item, usuario);
                        sequencia++;
                    }

                    trans.Commit();
                }
                catch (Exception e)
                {
                    throw new Exception(InnerException.Exception(e));
                }
                finally
                {
                    trans.Dispose();
                }
            }
        }

        /// <summary>
        /// Cancels the selected requests; Aberto and Aprovado requests can be cancelled. If any
        /// selected request is already Cancelado, Rejeitado or Utilizado, none are changed.
        /// </summary>
        public bool Cancelar(string[] ids, Usuario usuario)
        {
            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    var autRep = new AutorizacaoRepository(context);
                    if (!autRep.Autorizar(usuario.GrupoPermissaoID, "/Estoque/SolicitacaoCompra/Cancelar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // pesquisar cada IDs e filtrar por empresa que usuario esta conectado
                    var solicitacoes = context.SolicitacaoCompra.Where(x => ids.Contains(x.ID.ToString()) && x.EmpresaID == usuario.EmpresaID);
                    // IDs are matched as strings against ID.ToString(). IDs that do not exist or
                    // belong to another company are skipped silently, and an error is raised only
                    // when none match. The query is never null, so only the Any check can fail.
                    if (solicitacoes == null || !solicitacoes.Any())
                        throw new Exception("Nenhum solicitação encontrada");

                    // solicitacoes is an unexecuted query, so each Any check and the loop below
                    // run a separate database query.
                    if (solicitacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Cancelado))
                        throw new Exception("Existe Solicitações Canceladas");

                    if (solicitacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Rejeitado))
                        throw new Exception("Existe Solicitações Rejeitadas");

                    if (solicitacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Utilizado))
                        throw new Exception("Existe Solicitações Utilizadas");

                    // Save is called once per entity. Earlier saves are still undone if a later
                    // one fails, because all of them are inside the transaction.
                    foreach (var item in solicitacoes)
                    {
                        item.Situacao = (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Cancelado;
                        context.Save();
                    }

                    // The method returns true on success; every failure throws instead of
                    // returning false.
                    trans.Commit();
                    return true;
                }
                catch (Exception e)
                {
                    throw new Exception(InnerException.Exception(e));
                }
                finally
                {
                    trans.Dispose();
                }
            }
        }

        /// <summary>
        /// Approves the selected requests and records the current user's person as approver. Only
        /// requests in none of the four excluded statuses pass, so in practice only open ones.
        /// </summary>
        public bool Aprovar(string[] ids, Usuario usuario)
        {
            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    var autRep = new AutorizacaoRepository(context);
                    if (!autRep.Autorizar(usuario.GrupoPermissaoID, "/Estoque/SolicitacaoCompra/Aprovar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // pesquisar cada IDs e filtrar por empresa que usuario esta conectado
                    var solicitacoes = context.SolicitacaoCompra.Where(x => ids.Contains(x.ID.ToString()) && x.EmpresaID == usuario.EmpresaID);
                    // Same tenant-filtered string ID matching as Cancelar: unknown or foreign IDs
                    // are ignored as long as at least one matches.
                    if (solicitacoes == null || !solicitacoes.Any())
                        throw new Exception("Nenhum solicitação encontrada");

                    if (solicitacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Cancelado))
                        throw new Exception("Existe Solicitações Canceladas");

                    // Approving an already approved request is refused for the whole selection,
                    // not just skipped.
                    if (solicitacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Aprovado))
                        throw new Exception("Existe Solicitações Aprovadas");

                    if (solicitacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Rejeitado))
                        throw new Exception("Existe Solicitações Rejeitadas");

                    if (solicitacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Utilizado))
                        throw new Exception("Existe Solicitações Utilizadas");

                    foreach (var item in solicitacoes)
                    {
                        item.Situacao = (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Aprovado;
                        // A user without a PessoaID throws here, and every approval in this call
                        // is rolled back.
                        item.AprovadoID = usuario.PessoaID.Value;

                        context.Save();
                    }

                    trans.Commit();
                    return true;
                }
                catch (Exception e)
                {
                    throw new Exception(InnerException.Exception(e));
                }
                finally
                {
                    trans.Dispose();
                }
            }
        }

        /// <summary>
        /// Rejects the selected requests using the same ID matching and the same four-status guard
        /// as Aprovar. It does not record who rejected them.
        /// </summary>
        public bool Rejeitar(string[] ids, Usuario usuario)
        {
            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    var autRep = new AutorizacaoRepository(context);
                    if (!autRep.Autorizar(usuario.GrupoPermissaoID, "/Estoque/SolicitacaoCompra/Rejeitar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // pesquisar cada IDs e filtrar por empresa que usuario esta conectado
                    var solicitacoes = context.SolicitacaoCompra.Where(x => ids.Contains(x.ID.ToString()) && x.EmpresaID == usuario.EmpresaID);
                    if (solicitacoes == null || !solicitacoes.Any())
                        throw new Exception("Nenhum solicitação encontrada");

                    if (solicitacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Cancelado))
                        throw new Exception("Existe Solicitações Canceladas");

                    if (solicitacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Aprovado))
                        throw new Exception("Existe Solicitações Aprovadas");

                    if (solicitacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Rejeitado))
                        throw new Exception("Existe Solicitações Rejeitadas");

                    if (solicitacoes.Any(x => x.Situacao == (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Utilizado))
                        throw new Exception("Existe Solicitações Utilizadas");

                    // Only Situacao changes; AprovadoID keeps whatever value it had.
                    foreach (var item in solicitacoes)
                    {
                        item.Situacao = (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Rejeitado;

                        context.Save();
                    }

                    trans.Commit();
                    return true;
                }
                catch (Exception e)
                {
                    throw new Exception(InnerException.Exception(e));
                }
                finally
                {
                    trans.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets the status of the request linked to a purchase-order item. The default of 4 is
        /// applied when the caller passes no status.
        /// </summary>
        public void AlteraStatusSolicitacao(PedidoCompraItem item, int empresaId, byte situacao = 4)
        {
            // SolicitacaoCompraID must have a value, otherwise .Value throws before the lookup.
            var itemEntidade = this.ObterPorId(item.SolicitacaoCompraID.Value);
            if (itemEntidade == null || itemEntidade.EmpresaID != empresaId)
                throw new Exception("Solicitação de Compra não encontrado, ItemID: " + item.ItemID);

            // The status is only set on the tracked entity; nothing in this method saves it.
            itemEntidade.Situacao = situacao;
        }
    }
}
