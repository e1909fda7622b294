/*
 * Stores and changes purchase orders for one company and establishment, using the EntitiesContext
 * held by GenericRepository. The read methods filter by EmpresaID and EstabelecimentoID and
 * stretch date ranges to whole days. Pesquisa builds a parameterized raw SQL query for listing.
 * Salvar, Cancelar, Aprovar and Rejeitar each open a database transaction, check the user's
 * permission group against a route string through AutorizacaoRepository, check the orders' current
 * Situacao, and then write; along the way they move linked purchase requests between states
 * through SolicitacaoCompraRepository. EnviarWhatsapp reads messaging settings, uploads an already
 * generated PDF and sends it with a greeting through BWSService.
 */
using Infra.Resource;
using Models;
using Models.Configuracao;
using Models.Estoque;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using ViewModels.Estoque;
using Infra.Security;
using Repository.Movimentacao;
using System.IO;
using Integration.Message;
using ViewModels.Integration;

namespace Repository.Estoque
{
    /// <summary>
    /// Each query here filters by EmpresaID, so an ID that belongs to another company behaves as if
    /// it were not found.
    /// </summary>
    public class PedidoCompraRepository : GenericRepository<PedidoCompra>
    {
        /// <summary>
        /// The same context is handed to the helper repositories created inside the methods, so
        /// their changes join this repository's unit of work and open transaction.
        /// </summary>
        public PedidoCompraRepository(EntitiesContext context)
            : base(context) { }

        /// <summary>
        /// Returns the tracked entity or null. The edit path of Salvar changes the entity it gets
        /// here, so those changes are written when the context saves.
        /// </summary>
        public PedidoCompra ObterPorId(int empresaId, long id)
        {
            return context.PedidoCompra.FirstOrDefault(x => x.EmpresaID == empresaId && x.ID == id);
        }

        /// <summary>
        /// Finds the order made for one supplier (PessoaID) within one quotation. Orders with no
        /// CotacaoCompraID never match, and the first match is returned, or null.
        /// </summary>
        public PedidoCompra ObterPorIdCotacaoCompraFornecedor(int empresaId, long cotacaoCompraId, long fornecedorId)
        {
            return context.PedidoCompra.FirstOrDefault(x => x.EmpresaID == empresaId && x.CotacaoCompraID != null && x.CotacaoCompraID.Value == cotacaoCompraId && x.PessoaID == fornecedorId);
        }

        public List<PedidoCompra> GetPeriodoPorEmissao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            // The time is cut to the start of the day.
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            // Only the date part of fim is used, and .997 is the last time of day a SQL Server
            // datetime holds before midnight. For example, fim at 08:15 becomes 23:59:59.997 on
            // the same day, so the whole last day is included.
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // Uses AsNoTracking, so the returned orders are detached and editing them does not
            // reach the database through this context.
            return context.PedidoCompra.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId &&
            x.Emissao.CompareTo(dataInicio) >= 0 && x.Emissao.CompareTo(datafim) <= 0).ToList();
        }

        /// <summary>
        /// Same whole-day widening as GetPeriodoPorEmissao, but it filters on Inclusao instead of
        /// Emissao.
        /// </summary>
        public List<PedidoCompra> GetPeriodoPorInclusao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            return context.PedidoCompra.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId &&
            x.Inclusao.CompareTo(dataInicio) >= 0 && x.Inclusao.CompareTo(datafim) <= 0).ToList();
        }

        /// <summary>
        /// Returns untracked orders whose Situacao is Aprovado, for one establishment and with no
        /// date limit.
        /// </summary>
        public List<PedidoCompra> GetAprovados(int empresaId, long estabelecimentoId)
        {
            return context.PedidoCompra.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId &&
            w.Situacao == (byte)Enumerador.Estoque.PedidoCompraSituacao.Aprovado).ToList();
        }

        /// <summary>
        /// If the pair has any order, it loads them all, parses each Codigo as an int, and returns
        /// the maximum plus one; otherwise it returns 1. For example, codes "7", "12" and "9" give
        /// 13. A Codigo that is not numeric makes Convert.ToInt32 throw.
        /// </summary>
        public long ObterProximoCodigo(int empresaId, long estabelecimentoId)
        {
            return Convert.ToInt64(ObterTodos().Any(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId) ? ObterTodos().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId).ToList().Max(x => Convert.ToInt32(x.Codigo)) : 0) + 1;
        }

        /// <summary>
        /// Builds the WHERE tail as fixed clause text in sql and passes every user value as a
        /// SqlParameter. Each optional filter adds both its clause and its parameter.
        /// </summary>
        public IEnumerable<PedidoCompraViewModel> Pesquisa(PedidoCompraFiltroViewModel filtro)
        {
            string sql = "";

            // The end bound is the next midnight minus 3 ms. For example, any time on a given day
            // becomes 23:59:59.997 of that day, which matches the range used by
            // GetPeriodoPorEmissao.
            var parametros = new List<object>
            {
                new SqlParameter("@empresaId", filtro.EmpresaId),
                new SqlParameter("@estabelecimentoId", filtro.EstabelecimentoId),
                new SqlParameter("@inicio", filtro.InicioDateTime.Date),
                new SqlParameter("@fim", filtro.FimDateTime.Date.AddDays(1).AddMilliseconds(-3))
            };

            // Tipo 0 filters on Emissao and 1 on Inclusao. Any other value falls back to Emissao,
            // so a date range is always applied.
            if (filtro.Tipo == 0) //data de emissao
            {
                sql += " AND PC.Emissao BETWEEN @inicio AND @fim";
            }
            else if (filtro.Tipo == 1) //data de inclusao
            {
                sql += " AND PC.Inclusao BETWEEN @inicio AND @fim";
            }
            else
            {
                sql += " AND PC.Emissao BETWEEN @inicio AND @fim";
            }

            //SITUACAO
            if (filtro.Situacao != 10)
            {
                // A Situacao of 10 skips this filter; any other value must match exactly.
                sql += " AND PC.Situacao = @situacao";
                parametros.Add(new SqlParameter("@situacao", filtro.Situacao));
            }

            //PARTICIPANTE
            if (filtro.Participante != 0)
            {
                // A Participante of 0 means no supplier filter; otherwise PessoaID must match.
                sql += " AND PC.PessoaID = @participante";
                parametros.Add(new SqlParameter("@participante", filtro.Participante));
            }

            //SETOR
            if (filtro.SetorID != 0)
            {
                // A SetorID of 0 means no sector filter.
                sql += " AND PC.SetorID = @setorId";
                parametros.Add(new SqlParameter("@setorId", filtro.SetorID));
            }

            //NÚMERO
            if (filtro.Numero != 0)
            {
                // Numero is compared with Codigo; 0 means no number filter.
                sql += " AND PC.Codigo = @numero";
                parametros.Add(new SqlParameter("@numero", filtro.Numero));
            }

            // The column aliases are the names SqlQuery maps onto PedidoCompraViewModel
            // properties. Because Setor and Pessoa are INNER JOINs, orders with no matching sector
            // or person row are left out. The two LEFT JOINs leave Solicitante and Aprovador null
            // when no person is linked.
            string view = string.Format(@"SELECT
                                        PC.ID,
	                                    PC.Inclusao,
	                                    PC.Emissao,
	                                    PC.Codigo,
	                                    P.Codigo CodigoParticipante,
	                                    P.Nome Participante,
	                                    PC.SubTotal,
	                                    PC.Desconto,
	                                    PC.Acrescimo,
                                        PC.Total,
										PC.Situacao,
										PC.Observacao,
	                                    ISNULL(S.Nome, '') AS Setor,
	                                    SO.Nome Solicitante,
										SO.Apelido SolicitanteApelido,
										AP.Nome Aprovador,
										AP.Apelido AprovadorApelido
                                    FROM
	                                    Estoque.PedidoCompra PC
	                                    INNER JOIN Estoque.Setor S ON PC.SetorID = S.ID
										INNER JOIN Pessoa P ON PC.PessoaID = P.ID
										LEFT JOIN Pessoa SO ON PC.SolicitanteID = SO.ID
										LEFT JOIN Pessoa AP ON PC.AprovadoID = AP.ID
                                    WHERE
	                                    PC.EmpresaID = @empresaId AND PC.EstabelecimentoID = @estabelecimentoId
	                                    {0} ", sql);

            // ToList runs the query at once and returns a plain list, not an open query.
            return context.Database.SqlQuery<PedidoCompraViewModel>(view, parametros.ToArray()).ToList();
        }

        /// <summary>
        /// Validates the order and its items, recomputes the totals, may approve it in the same
        /// step, and then creates or updates it. Any exception aborts the whole save.
        /// </summary>
        public void Salvar(PedidoCompra pedido, Usuario usuario)
        {
            // All writes happen inside this transaction, including the request status saves made
            // during auto-approval. If anything throws before Commit, those writes are rolled back
            // with the rest.
            using (var t = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoCnx = new AutorizacaoRepository(context);
                    // The company always comes from the logged-in user, never from the incoming
                    // order.
                    pedido.EmpresaID = usuario.EmpresaID;

                    // The required-field checks run before any database read, so an incomplete
                    // order fails early with a specific message.
                    if (pedido.PessoaID == 0)
                        throw new Exception("Atenção: Campo Participante Obrigatório");

                    if (pedido.SetorID == 0)
                        throw new Exception("Atenção: Campo Setor Obrigatório");

                    if (pedido.Emissao == DateTime.MinValue)
                        throw new Exception("Atenção: Campo Emissão Obrigatório");

                    // The sector must belong to the user's company and also to the user's current
                    // establishment.
                    var setor = context.Setor.FirstOrDefault(f => f.ID == pedido.SetorID && f.EmpresaID == usuario.EmpresaID);
                    if (setor == null)
                        throw new Exception("Atenção: Setor não encontrado");

                    if (setor.EstabelecimentoID != usuario.EstabelecimentoID)
                        throw new Exception("Atenção: Setor não faz parte do estabelecimento selecionado");

                    var itemCnx = new ItemRepository(context);

                    // Every item must name an existing product of the company, have a MedidaID,
                    // and have no differential price registered for this supplier on the Emission
                    // date. The first item that fails aborts the save.
                    foreach (var pi in pedido.PedidoCompraItem)
                    {
                        Item itemDetachado = itemCnx.ObterPorIdDetachado(pi.ItemID, usuario.EmpresaID);

                        if (itemDetachado == null)
                            throw new Exception("Atenção: Produto não encontrado");

                        if (pi.MedidaID == 0)
                            throw new Exception($"Atenção: Campo Medida Obrigatório, produto {itemDetachado.Nome}");

                        //verifica se existe preco diferencial cadastrado
                        var itemFornecedorPreco = itemCnx.TemPrecoDiferencial(itemDetachado, pedido.PessoaID, pedido.Emissao);
                        if (itemFornecedorPreco != null)
                            throw new Exception($"Atenção: Produto {itemDetachado.Nome} tem um preço {itemFornecedorPreco.Valor.ToString("N")} diferencial para esse participante");

                        // The client's PrecoTotal is overwritten. For example, Preco 2.50 ×
                        // Quantidade 4 gives 10.00. SubTotal then sums the items, and Total =
                        // SubTotal + Acrescimo − Desconto, so 10 + 2 − 1 gives 11.
                        pi.PrecoTotal = pi.Preco * pi.Quantidade;
                    }

                    //SUBTOTAL
                    pedido.SubTotal = pedido.PedidoCompraItem.Sum(s => s.PrecoTotal);

                    //TOTAL
                    pedido.Total = pedido.SubTotal + pedido.Acrescimo - pedido.Desconto;

                    var solicitacaoCnx = new SolicitacaoCompraRepository(context);

                    // Approval happens only when the caller asks for it and the group has the
                    // approve route. Without that right the order is still saved, just not
                    // approved, and no error is raised. PessoaID.Value throws if the user has no
                    // linked person.
                    if (pedido.Autorizar && autorizacaoCnx.Autorizar(usuario.GrupoPermissaoID, "/Estoque/PedidoCompra/Aprovar"))
                    {
                        pedido.Situacao = (byte)Enumerador.Estoque.PedidoCompraSituacao.Aprovado;
                        pedido.AprovadoID = usuario.PessoaID.Value;

                        //altera o status
                        foreach (var item in pedido.PedidoCompraItem.Where(x => x.SolicitacaoCompraID != null))
                        {
                            solicitacaoCnx.AlteraStatusSolicitacao(item, pedido.EmpresaID, (int)Enumerador.Estoque.SolicitacaoCompraSituacao.Utilizado);

                            // Saves once per linked item, inside the open transaction, after
                            // marking that item's request as Utilizado.
                            context.Save();
                        }

                    }

                    // An ID of 0 means a new order; any other ID edits the stored order. Each path
                    // checks its own permission route.
                    if (pedido.ID == 0)
                    {
                        if (!autorizacaoCnx.Autorizar(usuario.GrupoPermissaoID, "/Estoque/PedidoCompra/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        pedido.EstabelecimentoID = usuario.EstabelecimentoID;
                        pedido.SolicitanteID = usuario.PessoaID.Value;
                        // The establishment, requester and sequential code are set only on
                        // creation. The edit path never copies them, so they keep their stored
                        // values.
                        pedido.Codigo = ObterProximoCodigo(usuario.EmpresaID, usuario.EstabelecimentoID).ToString();

                        // Novo, inherited from GenericRepository, receives the fully validated
                        // order along with its items and totals.
                        Novo(pedido, usuario);
                    }
                    else
                    {

                        if (!autorizacaoCnx.Autorizar(usuario.GrupoPermissaoID, "/Estoque/PedidoCompra/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Loads the tracked stored order, limited to the user's company, and
                        // copies the editable fields onto it.
                        var pedidoEntity = ObterPorId(usuario.EmpresaID, pedido.ID);
                        if (pedidoEntity == null)
                            throw new Exception("Nenhum Pedido encontrado");

                        pedidoEntity.Observacao = pedido.Observacao;
                        pedidoEntity.Emissao = pedido.Emissao;
                        pedidoEntity.PessoaID = pedido.PessoaID;
                        pedidoEntity.SetorID = pedido.SetorID;
                        pedidoEntity.SubTotal = pedido.SubTotal;
                        pedidoEntity.Desconto = pedido.Desconto;
                        pedidoEntity.Acrescimo = pedido.Acrescimo;
                        pedidoEntity.Total = pedido.Total;
                        // AprovadoID is copied as received. If auto-approval above set
                        // pedido.AprovadoID, that approval is carried into the stored order here.
                        pedidoEntity.AprovadoID = pedido.AprovadoID;

                        // When AprovadoID is null, the stored Situacao is left unchanged.
                        if (pedido.AprovadoID != null)
                            pedidoEntity.Situacao = (byte)Enumerador.Estoque.PedidoCompraSituacao.Aprovado;

                        //remove do banco
                        for (int i = pedidoEntity.PedidoCompraItem.Count - 1; i >= 0; i--)
                        {
                            // A stored item is removed when no incoming item has its ID. Indexes
                            // are walked from the end so that, if a removal also shrinks the
                            // navigation collection, the lower indexes still point at items not
                            // yet visited.
                            bool remove = pedido.PedidoCompraItem.All(x => x.ID != pedidoEntity.PedidoCompraItem.ElementAt(i).ID);
                            if (remove)
                            {
                                // Before the item is deleted, its linked purchase request is set
                                // back to Aberto.
                                var pitem = pedidoEntity.PedidoCompraItem.ElementAt(i);

                                //altera o status da solicitacao
                                if (pitem.SolicitacaoCompraID != null)
                                    solicitacaoCnx.AlteraStatusSolicitacao(pitem, pedido.EmpresaID, (int)Enumerador.Estoque.SolicitacaoCompraSituacao.Aberto);

                                context.PedidoCompraItem.Remove(pitem);
                            }
                        }

                        //adiciona ou atualiza
                        foreach (var item in pedido.PedidoCompraItem)
                        {
                            // Incoming items with ID 0 become new entities, and the others are
                            // matched by ID. An incoming non-zero ID that is not in the stored
                            // order gives null and is skipped.
                            PedidoCompraItem pedidoEntityItem = item.ID == 0 ? new PedidoCompraItem() : pedidoEntity.PedidoCompraItem.FirstOrDefault(x => x.ID == item.ID);

                            if (pedidoEntityItem != null)
                            {
                                pedidoEntityItem.PedidoCompraID = pedidoEntity.ID;
                                pedidoEntityItem.ItemID = item.ItemID;
                                pedidoEntityItem.Fator = item.Fator;
                                pedidoEntityItem.MedidaID = item.MedidaID;
                                pedidoEntityItem.Preco = item.Preco;
                                // This PrecoTotal was already recomputed from Preco × Quantidade
                                // in the validation loop.
                                pedidoEntityItem.PrecoTotal = item.PrecoTotal;
                                pedidoEntityItem.Quantidade = item.Quantidade;
                                pedidoEntityItem.SolicitacaoCompraID = item.SolicitacaoCompraID;
                                pedidoEntityItem.Observacao = item.Observacao;

                                // Only new entities are added to the collection, because matched
                                // ones are already tracked.
                                if (item.ID == 0)
                                    pedidoEntity.PedidoCompraItem.Add(pedidoEntityItem);
                            }
                        }

                        // The edit path saves through the context overload that takes the user;
                        // the create path relies on Novo.
                        context.SaveChanges(usuario);
                    }

                    // Commit is reached only when every check and write before it succeeded.
                    t.Commit();
                }
                catch (Exception ex)
                {
                    t.Dispose();
                    // Disposing the uncommitted transaction rolls it back. The error is rethrown
                    // as a new Exception carrying only the message from InnerException.Exception,
                    // so the original exception type is not kept.
                    throw new Exception(InnerException.Exception(ex));
                }
            }
        }

        /// <summary>
        /// IDs arrive as strings and are matched against x.ID.ToString() inside the query. The
        /// whole batch is refused if any order is Cancelado, Rejeitado or Utilizado. The rest
        /// become Cancelado, and their linked requests are cancelled too.
        /// </summary>
        public bool Cancelar(string[] ids, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoCnx = new AutorizacaoRepository(context);

                    if (!autorizacaoCnx.Autorizar(usuario.GrupoPermissaoID, "/Estoque/PedidoCompra/Cancelar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // The query is not materialized here. Each Any below runs again against the
                    // database, and the foreach loads the tracked entities.
                    var result = context.PedidoCompra.Where(x => ids.Contains(x.ID.ToString()) && x.EmpresaID == usuario.EmpresaID);

                    if (result == null || !result.Any())
                        throw new Exception("Nenhum Pedido encontrado");

                    //verifica se existe situacao cancelada
                    if (result.Any(x => x.Situacao == (byte)Enumerador.Estoque.PedidoCompraSituacao.Cancelado))
                        throw new Exception("Existe Pedido(s) Cancelado(s)");

                    //verifica se existe situacao rejeitada
                    if (result.Any(x => x.Situacao == (byte)Enumerador.Estoque.PedidoCompraSituacao.Rejeitado))
                        throw new Exception("Existe Pedido(s) Rejeitado(s)");

                    //verifica se existe situacao utilizada
                    if (result.Any(x => x.Situacao == (byte)Enumerador.Estoque.PedidoCompraSituacao.Utilizado))
                        throw new Exception("Existe Pedido(s) Utilizado(s)");


                    foreach (var v in result)
                    {
                        v.Situacao = (byte)Enumerador.Estoque.PedidoCompraSituacao.Cancelado;

                        foreach (var item in v.PedidoCompraItem.Where(w => w.SolicitacaoCompraID != null))
                        {
                            // A linked request is changed only when its navigation property yields
                            // an entity.
                            if (item.SolicitacaoCompra != null)
                                item.SolicitacaoCompra.Situacao = (byte)Enumerador.Estoque.SolicitacaoCompraSituacao.Cancelado;
                        }
                    }

                    // One save covers every cancelled order and request, and then the transaction
                    // is committed.
                    context.Save();

                    transaction.Commit();

                    // Returns true only on success; every failure reaches the caller as an
                    // exception.
                    return true;
                }
                catch (Exception ex)
                {
                    transaction.Dispose();
                    throw new Exception(InnerException.Exception(ex));
                }
            }
        }

        /// <summary>
        /// Unlike Cancelar and Rejeitar, this method reports failures through the returned result
        /// instead of throwing. Success becomes true only after Commit. The batch is refused if any
        /// order is already Cancelado, Aprovado, Rejeitado or Utilizado.
        /// </summary>
        public GenericSimpleResult Aprovar(string[] ids, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoCnx = new AutorizacaoRepository(context);

                    if (!autorizacaoCnx.Autorizar(usuario.GrupoPermissaoID, "/Estoque/PedidoCompra/Aprovar"))
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        // The early returns leave the using block without Commit; nothing has been
                        // written at that point.
                        return result;
                    }

                    var lista = context.PedidoCompra.Where(x => ids.Contains(x.ID.ToString()) && x.EmpresaID == usuario.EmpresaID);

                    if (lista == null || !lista.Any())
                    {
                        result.Message = "Nenhum Pedido encontrado";
                        return result;
                    }

                    //verifica se existe situacao cancelada
                    if (lista.Any(x => x.Situacao == (byte)Enumerador.Estoque.PedidoCompraSituacao.Cancelado))
                    {
                        result.Message = "Existe Pedidos Cancelado";
                        return result;
                    }

                    //verifica se existe situacao aprovada
                    if (lista.Any(x => x.Situacao == (byte)Enumerador.Estoque.PedidoCompraSituacao.Aprovado))
                    {
                        result.Message = "Existe Pedidos Aprovado";
                        return result;
                    }

                    //verifica se existe situacao rejeitada
                    if (lista.Any(x => x.Situacao == (byte)Enumerador.Estoque.PedidoCompraSituacao.Rejeitado))
                    {
                        result.Message = "Existe Pedidos Rejeitado";
                        return result;
                    }

                    //verifica se existe situacao utilizada
                    if (lista.Any(x => x.Situacao == (byte)Enumerador.Estoque.PedidoCompraSituacao.Utilizado))
                    {
                        result.Message = "Existe Pedidos Utilizado";
                        return result;
                    }

                    var solicitacaoCnx = new SolicitacaoCompraRepository(context);

                    foreach (var v in lista)
                    {
                        v.Situacao = (byte)Enumerador.Estoque.PedidoCompraSituacao.Aprovado;
                        // The approver recorded is the user's linked person; PessoaID.Value throws
                        // if it is null, and the catch turns that into the message.
                        v.AprovadoID = usuario.PessoaID.Value;

                        // Each request linked to an approved item moves to Utilizado, the same
                        // effect as auto-approval in Salvar.
                        foreach (var item in v.PedidoCompraItem.Where(x => x.SolicitacaoCompraID != null))
                            solicitacaoCnx.AlteraStatusSolicitacao(item, usuario.EmpresaID, (int)Enumerador.Estoque.SolicitacaoCompraSituacao.Utilizado);
                    }

                    context.Save();

                    transaction.Commit();

                    result.Success = true;

                }
                catch (Exception ex)
                {
                    transaction.Dispose();
                    // Any exception, including a failed save, becomes the result message, and
                    // Success is left unset.
                    result.Message = InnerException.Exception(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Applies the same batch checks as Aprovar but throws on failure, and it sets Situacao to
        /// Rejeitado. Linked purchase requests are not touched.
        /// </summary>
        public bool Rejeitar(string[] ids, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoCnx = new AutorizacaoRepository(context);

                    if (!autorizacaoCnx.Autorizar(usuario.GrupoPermissaoID, "/Estoque/PedidoCompra/Rejeitar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    var result = context.PedidoCompra.Where(x => ids.Contains(x.ID.ToString()) && x.EmpresaID == usuario.EmpresaID);

                    if (result == null || !result.Any())
                        throw new Exception("Nenhum Pedido encontrado");

                    //verifica se existe situacao cancelada
                    if (result.Any(x => x.Situacao == (byte)Enumerador.Estoque.PedidoCompraSituacao.Cancelado))
                        throw new Exception("Existe Pedidos Cancelado");

                    //verifica se existe situacao aprovada
                    if (result.Any(x => x.Situacao == (byte)Enumerador.Estoque.PedidoCompraSituacao.Aprovado))
                        throw new Exception("Existe Pedidos Aprovado");

                    //verifica se existe situacao rejeitada
                    if (result.Any(x => x.Situacao == (byte)Enumerador.Estoque.PedidoCompraSituacao.Rejeitado))
                        throw new Exception("Existe Pedidos Rejeitado");

                    //verifica se existe situacao utilizada
                    if (result.Any(x => x.Situacao == (byte)Enumerador.Estoque.PedidoCompraSituacao.Utilizado))
                        throw new Exception("Existe Pedidos Utilizado");

                    foreach (var v in result)
                    {
                        v.Situacao = (byte)Enumerador.Estoque.PedidoCompraSituacao.Rejeitado;

                        // Saves once per order; all of these saves share the one transaction
                        // committed below.
                        context.Save();
                    }

                    transaction.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    transaction.Dispose();
                    throw new Exception(InnerException.Exception(ex));
                }
            }
        }

        //enviar whatsapp
        public GenericSimpleResult EnviarWhatsapp(PedidoCompra pedidoCompra, string whatsapp, string nomeArquivo, string path, Usuario usuario)
        {
            // Opens no transaction and writes nothing to the database. Each failure is returned as
            // a message instead of thrown.
            var result = new GenericSimpleResult();

            try
            {
                // These defaults are used only when no Mensageria row matches the user's company
                // and establishment.
                string url = "http://203.0.113.10:3020";
                string token = "TOKEN_PLACEHOLDER";

                // First looks for a WhatsApp BWS setting with the SetorCompra model. A row with no
                // EstabelecimentoID applies to every establishment of the company. The stored
                // token is decoded with Cryptography.Decodificar before use.
                var configuracao = context.Mensageria.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == (int)Enumerador.Configuracao.MensageriaTipo.Whatsapp && f.Integrador == (byte)Enumerador.Configuracao.MensageriaIntegrador.BWS && f.Modelo == (int)Enumerador.Configuracao.MensageriaWhatsappModelo.SetorCompra && (f.EstabelecimentoID == null || f.EstabelecimentoID.Value == usuario.EstabelecimentoID));
                if (configuracao != null)
                {
                    url = configuracao.Url;
                    token = Cryptography.Decodificar(configuracao.Token);
                }
                else
                {
                    // Fallback: any WhatsApp BWS row with the same company and establishment
                    // scope, regardless of model.
                    configuracao = context.Mensageria.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == (int)Enumerador.Configuracao.MensageriaTipo.Whatsapp && f.Integrador == (byte)Enumerador.Configuracao.MensageriaIntegrador.BWS && (f.EstabelecimentoID == null || f.EstabelecimentoID.Value == usuario.EstabelecimentoID));
                    if (configuracao != null)
                    {
                        url = configuracao.Url;
                        token = Cryptography.Decodificar(configuracao.Token);
                    }
                }

                BWSService bwsService = new BWSService();

                StringBuilder mensagem = new StringBuilder();
                // Asterisks make the company name bold in WhatsApp. The greeting uses the
                // supplier's ApelidoOuNome, so the order's Pessoa must be loaded.
                mensagem.AppendLine("*" + usuario.Empresa.Nome + "*");
                mensagem.AppendLine("");
                mensagem.AppendLine(string.Concat("Olá ", pedidoCompra.Pessoa.ApelidoOuNome));
                mensagem.AppendLine("Segue o pedido de compra em pdf");
                mensagem.AppendLine("");

                // The PDF must already exist at path\nomeArquivo.pdf; this method only checks for
                // it and never creates it.
                var file = path + "\\" + nomeArquivo + ".pdf";

                if (!System.IO.File.Exists(file))
                {
                    result.Message = "PDF não gerado, tente novamente";
                    return result;
                }

                // The file is sent as base64. The token returned by Upload is the one that
                // attaches it to the message, so Upload must succeed before EnviarMensagem is
                // called.
                var noteFile = Library.Utils.Imagem.CaminhoToBase64(file);
                var fileName = nomeArquivo + ".pdf";
                var upload = bwsService.Upload(url, fileName, noteFile);
                if (!upload.Success)
                {
                    result.Message = "Erro ao converter pdf: " + upload.Message;
                    return result;
                }

                // Uses two tokens: the configuration token to authorize the send, and the upload
                // token to identify the PDF.
                var send = bwsService.EnviarMensagem(url, token, whatsapp, mensagem.ToString(), upload.Result.token);
                if (!send.Success)
                {
                    result.Message = "Whatsapp não enviado, erro: " + send.Message;
                    return result;
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                // Exceptions, such as a missing Pessoa or Empresa navigation, end up as the result
                // message.
                result.Message = InnerException.Exception(ex);
            }

            return result;
        }
    }
}
