/*
 * Moves a Movimento through the encomenda lifecycle using the shared EF context. The four steps
 * are cancellation, start of production, production finished, and dispatch for delivery. Each
 * method opens a database transaction, validates the current Situacao and Status, checks the
 * user's group permission against a route string, updates the movement, appends a
 * MovimentoSituacao history row, mirrors the new state on a linked MarketPlacePedido, and saves
 * before committing. Cancellation also returns product quantities to stock. When the company's
 * control panel is missing or has EncomendaSeguirStatus set, the forward steps must follow
 * Pendente, EmProducao, PedidoPronto, SaiuParaEntrega in that order.
 */
using Models;
using Models.dbo;
using Models.Seguranca;
using Models.Movimentacao;
using Models.Estoque;
using Infra.Resource;
using System.Data.Entity;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Models.Configuracao;
using Models.Pdv;
using System.Drawing.Imaging;
using NFe.Classes;
using NFe.Classes.Informacoes;
using NFe.Classes.Informacoes.Identificacao;
using ViewModels.PDV;
using ViewModels;
using Business;
using ViewModels.Estoque;
using System.IO.Compression;
using Microsoft.AspNet.Identity.EntityFramework;
using Infra;
using Repository.dbo;
using Repository.Estoque;
using Repository.Seguranca;
using Repository.Pdv;
using Repository.Movimentacao;
using Repository.Configuracao;
using System.Web;
using System.Transactions;
using Business.Financeiro;

namespace Repository.Movimentacao
{
    public partial class MovimentoRepository : GenericRepository<Models.Movimentacao.Movimento>
    {
        /// <summary>
        /// Cancels an open encomenda that has no paid payment line, returns its product quantities
        /// to stock, and records the change. Passing validarPermissao as false skips only the route
        /// permission check; every state check still applies. This method never reads the control
        /// panel, so the Aberta, Entregue and Finalizada rules always hold here, unlike in the
        /// forward steps.
        /// </summary>
        public void CancelarEncomenda(Models.Movimentacao.Movimento movimento, Models.Seguranca.Usuario usuario, bool validarPermissao = true)
        {
            // The repositories created below are built on this same context, so their work runs
            // inside this transaction. If any step throws, Commit is never reached and the
            // transaction is disposed uncommitted, which rolls everything back.
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Situacao is checked before Status, so a closed movement with a null Status
                    // gets the 'must be open' message rather than 'not found'. A movement already
                    // cancelled also stops here, because cancellation sets Situacao to Cancelada.
                    if (movimento.Situacao != (byte)Enumerador.Movimentacao.VendaSituacao.Aberta)
                    {
                        throw new Exception("Só pode cancelar uma encomenda, caso esteja aberta");
                    }

                    // A null Status is treated as no encomenda; every method in this class rejects
                    // it before changing anything.
                    if (movimento.Status == null)
                    {
                        throw new Exception("Encomenda não encontrado");
                    }

                    // Delivered and finalized encomendas cannot be cancelled. Any other non-null
                    // status passes these checks, including EmProducao, PedidoPronto and
                    // SaiuParaEntrega.
                    if (movimento.Status == (byte)Enumerador.Movimentacao.EncomendaStatus.Entregue)
                    {
                        throw new Exception("Encomenda já se encontra entregue");
                    }

                    if (movimento.Status == (byte)Enumerador.Movimentacao.EncomendaStatus.Finalizada)
                    {
                        throw new Exception("Encomenda já se encontra Finalizado");
                    }

                    // A single payment line with Pago true blocks cancellation; lines with Pago
                    // false or null do not.
                    if (movimento.MovimentoFormaPagamento.Any(a => a.Pago == true))
                    {
                        throw new Exception("Tem adiantamento nessa encomenda, por isso não é permitido cancelar.");
                    }

                    if (validarPermissao)
                    {
                        // Permission is granted per user group against this route string. A
                        // missing grant aborts before any field of the movement is changed.
                        if (!new AutorizacaoRepository(context).Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Encomenda/Cancelar", ""))
                        {
                            throw new Exception("Usuário sem permissão para cancelar a encomenda");
                        }
                    }

                    // Situacao and Status move to their cancelled values together. After this, a
                    // second cancellation fails the Aberta check, and the three forward steps fail
                    // their Cancelado check.
                    movimento.Situacao = (byte)Enumerador.Movimentacao.VendaSituacao.Cancelada;
                    movimento.Status = (byte)Enumerador.Movimentacao.EncomendaStatus.Cancelado;
                    // SincronizacaoStatus goes back to NaoSincronizado, so the movement counts as
                    // not synchronized after this change.
                    movimento.SincronizacaoStatus = (byte)Models.Movimentacao.Movimento.SincronizacaoMovimentoStatus.NaoSincronizado;
                    movimento.Cancelamento = DateTime.Now;

                    // Only the first marketplace order linked to this movement is updated. Orders
                    // with a null MovimentoID are excluded by the query.
                    var marketplacePedido = context.MarketPlacePedido.FirstOrDefault(w =>
                    w.MovimentoID != null &&
                    w.MovimentoID.Value == movimento.ID);

                    if (marketplacePedido != null)
                    {
                        marketplacePedido.Situacao = (byte)Enumerador.Movimentacao.MarketPlacePedidoSituacao.Cancelado;
                    }

                    // Only the first romaneio item that points at this movement is inspected.
                    var romaneioItem = context.RomaneioItem.FirstOrDefault(f => f.MovimentoID == movimento.ID);

                    if (romaneioItem != null)
                    {
                        if (romaneioItem.Romaneio != null)
                        {
                            // The romaneio changes only when this movement is its sole item. With
                            // one item, its Situacao becomes the fixed code 4; with three items,
                            // for example, it is left as is. The item row itself is not removed
                            // here.
                            if (romaneioItem.Romaneio.RomaneioItem.Count == 1)
                            {
                                romaneioItem.Romaneio.Situacao = 4;
                            }
                        }
                    }

                    // Appends a history row whose Situacao copies the new Status (Cancelado). It
                    // is stamped with the acting user, and all three dates get the current local
                    // time.
                    var situacao = new Models.Movimentacao.MovimentoSituacao();
                    situacao.GUID = Guid.NewGuid();
                    situacao.Inclusao = DateTime.Now;
                    situacao.Edicao = DateTime.Now;
                    situacao.Data = DateTime.Now;
                    situacao.Situacao = movimento.Status.Value;
                    situacao.MovimentoID = movimento.ID;
                    situacao.UsuarioID = usuario.Id;

                    movimento.MovimentoSituacao.Add(situacao);

                    //LOG
                    var movimentoLog = new Models.Movimentacao.MovimentoLog();
                    // The log entry reads usuario.PessoaID.Value, so a user without a PessoaID
                    // makes that call throw and the whole cancellation rolls back.
                    movimentoLog.GUID = Guid.NewGuid();
                    movimentoLog.Inclusao = DateTime.Now;
                    movimentoLog.Edicao = DateTime.Now;
                    movimentoLog.MovimentoID = movimento.ID;
                    movimentoLog.PessoaID = usuario.PessoaID.Value;
                    movimentoLog.Descricao = "Cancelado";

                    movimento.MovimentoLog.Add(movimentoLog);

                    var itemRepository = new ItemRepository(context);
                    var estoqueRepository = new EstoqueRepository(context);

                    // Every item line is reloaded by ItemID. A missing item, or one from another
                    // company, stops the cancellation, even when the line would not touch stock.
                    foreach (var movimentoItem in movimento.MovimentoItem)
                    {
                        var item = itemRepository.ObterPorId(movimentoItem.ItemID);

                        if (item == null || item.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Produto não encontrado");
                        }

                        // The loaded item is attached to the line before the stock call, which
                        // receives both.
                        movimentoItem.Item = item;

                        // Only items of type Produto touch stock; other item types are skipped
                        // after the company check.
                        if (item.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto)
                        {
                            // A product line must carry the sector it left from, because that
                            // SetorID goes into the stock request.
                            if (movimentoItem.SetorID == null)
                            {
                                throw new Exception(string.Format("Setor de Saida do produto {0} não encontrado", item.Nome));
                            }

                            // Builds the stock request. It carries the line's full quantity Qde,
                            // its sector and the movement's establishment, with Natureza fixed at
                            // 1 and NovoRegistro true. For example, a line of 5 units from sector
                            // 3 yields QtdeNovo 5 and SetorId 3.
                            var setorEstoqueProduto = new AtualizaEstoqueProdutoParametroViewModel();
                            setorEstoqueProduto.EstabelecimentoId = movimento.EstabelecimentoID;
                            setorEstoqueProduto.SetorId = movimentoItem.SetorID.Value;
                            setorEstoqueProduto.QtdeNovo = movimentoItem.Qde;
                            setorEstoqueProduto.Natureza = 1;
                            setorEstoqueProduto.NovoRegistro = true;

                            var estoqueCentroCusto = estoqueRepository.AtualizaEstoqueProduto(setorEstoqueProduto, item, movimentoItem);

                            // A failed stock update surfaces its own message and rolls back
                            // everything done so far, including earlier lines.
                            if (!estoqueCentroCusto.Success)
                            {
                                throw new Exception(estoqueCentroCusto.Message);
                            }
                        }
                    }

                    // Every Estoque row already tied to this movement gets Situacao 1. The query
                    // is deferred, so it runs when the loop enumerates it, and the tracked changes
                    // are written by the save below.
                    var estoqueMovimento = context.Estoque.Where(x => x.MovimentoID == movimento.ID);
                    foreach (var item in estoqueMovimento)
                    {
                        item.Situacao = 1;
                    }

                    // Cancellation saves through SaveChangesBasic, while the three forward steps
                    // call Save. Either way, all pending changes from the method are written in
                    // one call before the commit.
                    context.SaveChangesBasic();

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any error, including the validation messages above, is rethrown as a plain
                    // Exception whose message comes from InnerException.Exception. The original
                    // exception type is not kept.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Moves an encomenda to EmProducao and mirrors that on the linked marketplace order. When
        /// that marketplace has WhatsApp tracking on, it also builds a customer message and passes
        /// it to MalaDiretaRepository.
        /// </summary>
        public void IniciarProducaoEncomenda(Models.Movimentacao.Movimento movimento, Models.Seguranca.Usuario usuario)
        {
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Null and Cancelado statuses are rejected whatever the control panel says.
                    if (movimento.Status == null)
                    {
                        throw new Exception("Encomenda não encontrado");
                    }

                    if (movimento.Status == (byte)Enumerador.Movimentacao.EncomendaStatus.Cancelado)
                    {
                        throw new Exception("Encomenda já se encontra cancelado");
                    }
                    // The company's control panel decides how strict the step is. With no panel,
                    // no movement settings, or EncomendaSeguirStatus true, the sequence checks
                    // below apply. With the flag false, any non-null, non-cancelled status may
                    // jump to EmProducao, even on a closed movement.
                    var painelControle = new PainelControleRepository(context).ObterPorEmpresa(usuario.EmpresaID);

                    if(painelControle == null || painelControle.PainelControleMovimentacao == null || painelControle.PainelControleMovimentacao.EncomendaSeguirStatus)
                    {
                        if (movimento.Situacao != (byte)Enumerador.Movimentacao.VendaSituacao.Aberta)
                        {
                            throw new Exception("Só pode mudar a situção de uma encomenda, caso esteja aberta");
                        }

                        if (movimento.Status == (byte)Enumerador.Movimentacao.EncomendaStatus.Entregue)
                        {
                            throw new Exception("Encomenda já se encontra entregue");
                        }

                        if (movimento.Status == (byte)Enumerador.Movimentacao.EncomendaStatus.Finalizada)
                        {
                            throw new Exception("Encomenda já se encontra Finalizado");
                        }

                        // In strict mode only Pendente may start production; an encomenda already
                        // at PedidoPronto, for example, is refused.
                        if (movimento.Status != (byte)Enumerador.Movimentacao.EncomendaStatus.Pendente)
                        {
                            throw new Exception("Encomenda não se encontra pendente");
                        }
                    }

                    // The permission check runs in both modes but after the state checks, so a
                    // user who fails both sees the state error first.
                    if (!new AutorizacaoRepository(context).Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Encomenda/EmProducao", ""))
                    {
                        throw new Exception("Usuário sem permissão para esta ação");
                    }

                    // The status is set before the history row is built, so the row copies
                    // EmProducao from movement.Status.
                    movimento.Status = (byte)Enumerador.Movimentacao.EncomendaStatus.EmProducao;

                    var situacao = new Models.Movimentacao.MovimentoSituacao();
                    situacao.GUID = Guid.NewGuid();
                    situacao.Inclusao = DateTime.Now;
                    situacao.Edicao = DateTime.Now;
                    situacao.Data = DateTime.Now;
                    situacao.Situacao = movimento.Status.Value;
                    situacao.MovimentoID = movimento.ID;
                    situacao.UsuarioID = usuario.Id;

                    movimento.MovimentoSituacao.Add(situacao);

                    //LOG
                    var movimentoLog = new Models.Movimentacao.MovimentoLog();
                    movimentoLog.GUID = Guid.NewGuid();
                    movimentoLog.Inclusao = DateTime.Now;
                    movimentoLog.Edicao = DateTime.Now;
                    movimentoLog.MovimentoID = movimento.ID;
                    movimentoLog.PessoaID = usuario.PessoaID.Value;
                    movimentoLog.Descricao = "Em produção";

                    movimento.MovimentoLog.Add(movimentoLog);

                    // The linked marketplace order, if there is one, follows the movement into its
                    // EmProducao situation.
                    var marketplacePedido = context.MarketPlacePedido.FirstOrDefault(w =>
                    w.MovimentoID != null &&
                    w.MovimentoID.Value == movimento.ID);

                    if (marketplacePedido != null)
                    {
                        marketplacePedido.Situacao = (byte)Enumerador.Movimentacao.MarketPlacePedidoSituacao.EmProducao;

                        if (marketplacePedido.MarketPlace != null)
                        {
                            // Only marketplaces with AcompanhamentoWhatsapp build a notification.
                            // It uses a one-entry recipient list holding the order's customer name
                            // and phone, plus a text from Pedido carrying the status label and
                            // PrevisaoEntrega.
                            if (marketplacePedido.MarketPlace.AcompanhamentoWhatsapp)
                            {
                                var repMalaDireta = new MalaDiretaRepository(context);
                                var malaDireta = new List<MalaDiretaViewModel>();

                                MalaDiretaViewModel mvm = new MalaDiretaViewModel();
                                mvm.Nome = marketplacePedido.ClienteNome;
                                mvm.Telefone = marketplacePedido.Telefone;
                                malaDireta.Add(mvm);

                                // The marketplace order stays tracked, marked as modified, so its
                                // new status is written by the save below.
                                context.Entry(marketplacePedido).State = System.Data.Entity.EntityState.Modified;

                                var stb = repMalaDireta.Pedido(usuario, marketplacePedido, "EM PRODUÇÃO", movimento.PrevisaoEntrega, "");

                                // MalaDiretaRepository is built on this context and runs before
                                // the save. If Salvar throws, the status change is rolled back
                                // with everything else.
                                repMalaDireta.Salvar(stb.ToString(), "", malaDireta, usuario);
                            }
                        }
                    }

                    // Status, history, log and marketplace changes are written together, then
                    // committed.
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
        /// Moves an encomenda from EmProducao to PedidoPronto. It uses the same control-panel rule,
        /// history row, log entry and marketplace handling as IniciarProducaoEncomenda.
        /// </summary>
        public void ProducaoConcluidaEncomenda(Models.Movimentacao.Movimento movimento, Models.Seguranca.Usuario usuario)
        {
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                try
                {
                    if (movimento.Status == null)
                    {
                        throw new Exception("Encomenda não encontrado");
                    }

                    if (movimento.Status == (byte)Enumerador.Movimentacao.EncomendaStatus.Cancelado)
                    {
                        throw new Exception("Encomenda já se encontra cancelado");
                    }
                    var painelControle = new PainelControleRepository(context).ObterPorEmpresa(usuario.EmpresaID);

                    // In strict mode only an encomenda in EmProducao can be concluded. With
                    // EncomendaSeguirStatus false, any non-null, non-cancelled status passes.
                    if (painelControle == null || painelControle.PainelControleMovimentacao == null || painelControle.PainelControleMovimentacao.EncomendaSeguirStatus)
                    {
                        if (movimento.Situacao != (byte)Enumerador.Movimentacao.VendaSituacao.Aberta)
                        {
                            throw new Exception("Só pode mudar a situção de uma encomenda, caso esteja aberta");
                        }

                        if (movimento.Status == (byte)Enumerador.Movimentacao.EncomendaStatus.Entregue)
                        {
                            throw new Exception("Encomenda já se encontra entregue");
                        }

                        if (movimento.Status == (byte)Enumerador.Movimentacao.EncomendaStatus.Finalizada)
                        {
                            throw new Exception("Encomenda já se encontra Finalizado");
                        }

                        if (movimento.Status != (byte)Enumerador.Movimentacao.EncomendaStatus.EmProducao)
                        {
                            throw new Exception("Encomenda não se encontra em produção");
                        }
                    }

                    // Each step has its own route string, so a group can be allowed to start
                    // production but not to conclude it.
                    if (!new AutorizacaoRepository(context).Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Encomenda/ProducaoConcluida", ""))
                    {
                        throw new Exception("Usuário sem permissão para esta ação");
                    }

                    // Set before the history row so that the row records PedidoPronto.
                    movimento.Status = (byte)Enumerador.Movimentacao.EncomendaStatus.PedidoPronto;

                    var situacao = new Models.Movimentacao.MovimentoSituacao();
                    situacao.GUID = Guid.NewGuid();
                    situacao.Inclusao = DateTime.Now;
                    situacao.Edicao = DateTime.Now;
                    situacao.Data = DateTime.Now;
                    situacao.Situacao = movimento.Status.Value;
                    situacao.MovimentoID = movimento.ID;
                    situacao.UsuarioID = usuario.Id;

                    movimento.MovimentoSituacao.Add(situacao);

                    //LOG
                    var movimentoLog = new Models.Movimentacao.MovimentoLog();
                    movimentoLog.GUID = Guid.NewGuid();
                    movimentoLog.Inclusao = DateTime.Now;
                    movimentoLog.Edicao = DateTime.Now;
                    movimentoLog.MovimentoID = movimento.ID;
                    movimentoLog.PessoaID = usuario.PessoaID.Value;
                    movimentoLog.Descricao = "Pedido pronto";

                    movimento.MovimentoLog.Add(movimentoLog);

                    var marketplacePedido = context.MarketPlacePedido.FirstOrDefault(w =>
                    w.MovimentoID != null &&
                    w.MovimentoID.Value == movimento.ID);

                    if (marketplacePedido != null)
                    {
                        // The marketplace order moves to Pedido_Pronto whether or not WhatsApp
                        // tracking is on.
                        marketplacePedido.Situacao = (byte)Enumerador.Movimentacao.MarketPlacePedidoSituacao.Pedido_Pronto;

                        if (marketplacePedido.MarketPlace != null)
                        {
                            if (marketplacePedido.MarketPlace.AcompanhamentoWhatsapp)
                            {
                                var repMalaDireta = new MalaDiretaRepository(context);
                                var malaDireta = new List<MalaDiretaViewModel>();

                                MalaDiretaViewModel mvm = new MalaDiretaViewModel();
                                mvm.Nome = marketplacePedido.ClienteNome;
                                mvm.Telefone = marketplacePedido.Telefone;
                                malaDireta.Add(mvm);

                                // As in the production step, the marketplace order stays attached
                                // here, so its new Situacao is saved with the rest.
                                var stb = repMalaDireta.Pedido(usuario, marketplacePedido, "PEDIDO PRONTO", movimento.PrevisaoEntrega, "");

                                repMalaDireta.Salvar(stb.ToString(), "", malaDireta, usuario);
                            }
                        }
                    }

                    // Only an EntregaMarketPlaceTipo of exactly 37 sets
                    // IntegracaoAplicativoEntrega. A null or any other value leaves the flag as it
                    // was and never clears it.
                    if(movimento.EntregaMarketPlaceTipo != null)
                    {

                        if (movimento.EntregaMarketPlaceTipo == 37)
                        {
                            movimento.IntegracaoAplicativoEntrega = true;
                        }

                    }

                    // The flag change is saved together with the status, history, log and
                    // marketplace updates.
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
        /// Records that an encomenda left for delivery. It requires a delivery person from the
        /// user's company flagged as Entregador or Transportador, plus a delivery date. Both are
        /// stored on the movement and Status becomes SaiuParaEntrega. Unlike the other steps, it
        /// adds a history row but no MovimentoLog entry.
        /// </summary>
        public void SaiuParaEntregaEncomenda(Models.Movimentacao.Movimento movimento, long entregadorId, DateTime entrega, Models.Seguranca.Usuario usuario)
        {
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                try
                {
                    if (movimento.Status == null)
                    {
                        throw new Exception("Encomenda não encontrado");
                    }

                    var painelControleRepository = new PainelControleRepository(context);
                    // The panel is loaded before the cancelled check here, but the rule is the
                    // same: in strict mode only PedidoPronto may leave for delivery.
                    var painelControle = painelControleRepository.ObterPorEmpresa(usuario.EmpresaID);

                    if (movimento.Status == (byte)Enumerador.Movimentacao.EncomendaStatus.Cancelado)
                    {
                        throw new Exception("Encomenda já se encontra cancelado");
                    }

                    if(painelControle == null || painelControle.PainelControleMovimentacao == null || painelControle.PainelControleMovimentacao.EncomendaSeguirStatus)
                    {
                        if (movimento.Situacao != (byte)Enumerador.Movimentacao.VendaSituacao.Aberta)
                        {
                            throw new Exception("Só pode mudar a situção de uma encomenda, caso esteja aberta");
                        }

                        if (movimento.Status == (byte)Enumerador.Movimentacao.EncomendaStatus.Entregue)
                        {
                            throw new Exception("Encomenda já se encontra entregue");
                        }

                        if (movimento.Status == (byte)Enumerador.Movimentacao.EncomendaStatus.Finalizada)
                        {
                            throw new Exception("Encomenda já se encontra Finalizado");
                        }

                        if (movimento.Status != (byte)Enumerador.Movimentacao.EncomendaStatus.PedidoPronto)
                        {
                            throw new Exception("Encomenda não se encontra com pedido pronto");
                        }
                    }

                    var autorizacaoRepository = new AutorizacaoRepository(context);

                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Encomenda/SaiuParaEntrega", ""))
                    {
                        throw new Exception("Usuário sem permissão para esta ação");
                    }

                    // These field checks come after the permission check. An id of 0 means no
                    // delivery person was chosen, and DateTime.MinValue, the default of DateTime,
                    // means no date.
                    if (entregadorId == 0)
                    {
                        throw new Exception("Campo Entregador Obrigatório");
                    }

                    if (entrega == DateTime.MinValue)
                    {
                        throw new Exception("Campo Entrega Obrigatório");
                    }

                    var pessoaRepository = new PessoaRepository(context);
                    var pessoaEntregador = pessoaRepository.ObterPorId(entregadorId);
                    // The person must exist and belong to the user's company; a person from
                    // another company gets the same 'not found' message.
                    if (pessoaEntregador == null || pessoaEntregador.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Participante não encontrado");
                    }

                    // Either flag is enough; a person with neither is refused.
                    if (!(pessoaEntregador.Entregador || pessoaEntregador.Transportador))
                    {
                        throw new Exception("Esse Participante não é entregador/transportador");
                    }

                    // The chosen delivery person and date are stored only after every check has
                    // passed.
                    movimento.EntregadorID = entregadorId;
                    movimento.Entrega = entrega;
                    movimento.Status = (byte)Enumerador.Movimentacao.EncomendaStatus.SaiuParaEntrega;

                    var situacao = new Models.Movimentacao.MovimentoSituacao();
                    situacao.GUID = Guid.NewGuid();
                    situacao.Inclusao = DateTime.Now;
                    situacao.Edicao = DateTime.Now;
                    situacao.Data = DateTime.Now;
                    situacao.Situacao = movimento.Status.Value;
                    situacao.MovimentoID = movimento.ID;
                    situacao.UsuarioID = usuario.Id;

                    movimento.MovimentoSituacao.Add(situacao);

                    // The linked marketplace order, if any, moves to SaiuParaEntrega.
                    var marketplacePedido = context.MarketPlacePedido.FirstOrDefault(f =>
                    f.MovimentoID != null &&
                    f.MovimentoID.Value == movimento.ID);

                    if (marketplacePedido != null)
                    {
                        marketplacePedido.Situacao = (byte)Enumerador.Movimentacao.MarketPlacePedidoSituacao.SaiuParaEntrega;

                        if (marketplacePedido.MarketPlace != null)
                        {
                            if (marketplacePedido.MarketPlace.AcompanhamentoWhatsapp)
                            {
                                var repMalaDireta = new MalaDiretaRepository(context);
                                var malaDireta = new List<MalaDiretaViewModel>();

                                MalaDiretaViewModel mvm = new MalaDiretaViewModel();
                                mvm.Nome = marketplacePedido.ClienteNome;
                                mvm.Telefone = marketplacePedido.Telefone;
                                malaDireta.Add(mvm);

                                // The message carries PrevisaoEntrega, not the entrega date just
                                // stored on the movement.
                                var stb = repMalaDireta.Pedido(usuario, marketplacePedido, "SAIU PARA ENTREGA", movimento.PrevisaoEntrega, "");

                                repMalaDireta.Salvar(stb.ToString(), "", malaDireta, usuario);
                            }
                        }
                    }

                    // Delivery person, date, status, history and marketplace changes are written
                    // in one save, then committed.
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
    }
}
