/*
 * Manages delivery runs (Romaneio), each grouping RomaneioItem rows that point to orders
 * (Movimento) under one deliverer with a delivery date and hour. It queries runs by delivery or
 * inclusion date, numbers and saves them, moves them through departure, return, checking and
 * cancellation, and closes their orders against the payments typed for the run. Most write methods
 * open a transaction on the shared EntitiesContext, load each linked order through
 * MovimentoRepository, change run and orders together, then call SaveChanges and Commit. Several
 * of them also check the user's permission path through AutorizacaoRepository first.
 * MovimentosFechar spreads the payments over the orders in list order, with VerificaPagamentos
 * carrying one payment across orders by ref and AdicionarFormaPagamentoPeloMovimento building each
 * payment line.
 */
using Infra.Resource;
using Microsoft.AspNet.Identity;
using Models;
using Models.Configuracao;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Pdv;
using Models.Seguranca;
using Repository.Configuracao;
using Repository.Financeiro;
using Repository.Fiscal;
using Repository.Pdv;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.PDV;

namespace Repository.Movimentacao
{
    /// <summary>
    /// Every method works through the inherited context field, and the repositories created inside
    /// the methods get that same context, so their edits are written by this class's SaveChanges
    /// calls.
    /// </summary>
    public class RomaneioRepository : GenericRepository<Romaneio>
    {       
        public RomaneioRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Reads one run with its items and each item's Movimento loaded eagerly and untracked, so
        /// edits to the returned graph are not picked up by SaveChanges. Returns null when no run
        /// has the ID, and no company filter is applied.
        /// </summary>
        public Romaneio ObterPorIdDetachado(long id)
        {
            return this.context.Romaneio.Include(x => x.RomaneioItem.Select(y => y.Movimento)).
            AsNoTracking().FirstOrDefault(x => x.ID == id);
        }

        /// <summary>
        /// Returns the runs of one company and establishment whose DataEntrega falls on the given
        /// calendar days; the time parts of inicio and fim play no role.
        /// </summary>
        public List<Romaneio> GetPeriodoPorDataEntrega(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            // The bounds are rebuilt from the year, month and day, and cover the whole first and
            // last days.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // CompareTo inside the Where is translated by Entity Framework into plain >= and <=
            // comparisons in the query.
            return this.context.Romaneio.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId &&
            x.DataEntrega.CompareTo(dataInicio) >= 0 &&
            x.DataEntrega.CompareTo(datafim) <= 0).ToList();
        }

        /// <summary>
        /// The hour strings must read as hours and minutes, since ':00.000' and ':59.997' are
        /// appended before TimeSpan.Parse, which throws FormatException otherwise. For example
        /// inicioHora '08:30' and fimHora '18:00' give inicio's date at 08:30:00.000 through fim's
        /// date at 18:00:59.997, so the whole last minute counts.
        /// </summary>
        public List<Romaneio> GetPeriodoPorDataEntrega(DateTime inicio, string inicioHora, DateTime fim, string fimHora, int empresaId, long estabelecimentoId)
        {
            DateTime dataInicio = inicio.Date.Add(TimeSpan.Parse(inicioHora + ":00.000"));
            DateTime datafim = fim.Date.Add(TimeSpan.Parse(fimHora + ":59.997"));

            return this.context.Romaneio.Where(x => 
            x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId &&
            x.DataEntrega.CompareTo(dataInicio) >= 0 && x.DataEntrega.CompareTo(datafim) <= 0)
            .ToList();
        }

        /// <summary>
        /// Unlike the overload above, date and hour are filtered separately: DataEntrega is
        /// compared with both dates at midnight and DataEntregaHora with the hour window, so 08:00
        /// to 18:00 over three days selects runs between 08:00 and 18:00 on each of those days
        /// rather than one continuous span.
        /// </summary>
        public List<Romaneio> GetPeriodoPorDataEntregaSemCanceladosSemEstornados(DateTime inicio, string inicioHora, DateTime fim, string fimHora, int empresaId, long estabelecimentoId)
        {
            DateTime dataInicio = inicio.Date;
            DateTime datafim = fim.Date;
            var horaInicio = TimeSpan.Parse(inicioHora + ":00.000");
            var horaFim = TimeSpan.Parse(fimHora + ":59.997");
            // A run is kept only when at least one item's Movimento has a Situacao other than 2
            // and 3, so a run with no items never matches, while a run mixing kept and excluded
            // orders is still returned.
            return this.context.Romaneio.Where(x =>
            x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId &&
            x.DataEntrega.CompareTo(dataInicio) >= 0 && x.DataEntrega.CompareTo(datafim) <= 0 &&
            x.DataEntregaHora.CompareTo(horaInicio) >= 0 && x.DataEntregaHora.CompareTo(horaFim) <= 0 &&
            x.RomaneioItem.Any(a => a.Movimento.Situacao != 2 && a.Movimento.Situacao != 3)) // NÃO CANCELADOS E NÃO ESTORNADOS
            .ToList();              
        }

        /// <summary>
        /// Same calendar-day window as GetPeriodoPorDataEntrega, applied to the run's Inclusao
        /// timestamp instead.
        /// </summary>
        public List<Romaneio> GetPeriodoPorInclusao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            return this.context.Romaneio.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId &&
            x.Inclusao.CompareTo(dataInicio) >= 0 &&
            x.Inclusao.CompareTo(datafim) <= 0).ToList();
        }

        /// <summary>
        /// Next Codigo for a company and establishment: the largest existing code read as a number,
        /// plus one, or 1 when the pair has no runs. For example codes '3', '10' and '9' give 10 +
        /// 1 = 11, where a text comparison would have picked '9'. Matching rows are loaded into
        /// memory before Max, and a Codigo that is not numeric makes Convert.ToInt64 throw
        /// FormatException.
        /// </summary>
        public long ObterProximoCodigo(int empresaId, long estabelecimentoId)
        {
            return Convert.ToInt64(this.ObterTodos().Any(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId) ? this.ObterTodos()
                .Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId)
                .ToList()
                .Max(x => Convert.ToInt64(x.Codigo)) : 0) + 1;
        }

        /// <summary>
        /// Validates and saves a run from the edit form inside one transaction. New and existing
        /// runs alike first stamp every listed order with the run's deliverer and delivery moment;
        /// the ID then selects between creating the run through the inherited Novo and merging the
        /// posted items into the stored run.
        /// </summary>
        public void Salvar(Romaneio romaneio, Usuario usuario)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    // PessoaID 0 means no deliverer was chosen; an empty item list is refused too,
                    // so a run saved here always holds at least one order.
                    if (romaneio.PessoaID == 0)
                        throw new Exception("Campo Transportador Obrigatório");

                    if (!romaneio.RomaneioItem.Any())
                        throw new Exception("Obrigatório no mínimo um movimento");

                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    var movimentoRepository = new MovimentoRepository(context);

                    foreach (var item in romaneio.RomaneioItem)
                    {
                        // ObterVendaPorId limits the lookup to the user's company; a missing order
                        // aborts the save before any run field is touched.
                        var movimento = movimentoRepository.ObterVendaPorId(item.MovimentoID, usuario.EmpresaID);
                        if (movimento == null)
                            throw new Exception("Movimento não encontrado");

                        movimento.EntregadorID = romaneio.PessoaID;
                        // Entrega joins the delivery date and hour as text and parses it back with
                        // the current culture, keeping hours and minutes only: DataEntregaHora
                        // 14:05:30 becomes 14:05 on DataEntrega's day. The same conversion appears
                        // in SaiuParaEntrega, NovoSaiuParaEntrega and AlterarSaiuParaEntrega.
                        movimento.Entrega = Convert.ToDateTime(romaneio.DataEntrega.ToShortDateString() + " " + (romaneio.DataEntregaHora).ToString(@"hh\:mm"));
                    }

                    if (romaneio.ID == 0)
                    {
                        // Creating and editing are authorized against different permission paths
                        // of the user's group.
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Romaneio/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // A new run takes the user's establishment and the next code computed for
                        // the user's company and establishment.
                        romaneio.EstabelecimentoID = usuario.EstabelecimentoID;
                        romaneio.Codigo = ObterProximoCodigo(usuario.EmpresaID, usuario.EstabelecimentoID).ToString();

                        // This branch makes no SaveChanges call of its own before the Commit
                        // below.
                        this.Novo(romaneio, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Romaneio/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // The stored run is looked up within the user's company, so the ID of
                        // another company's run ends in 'not found'. Only date, hour, deliverer
                        // and notes are copied; Codigo, Situacao and the kilometre fields keep
                        // their stored values.
                        var entity = context.Romaneio.FirstOrDefault(x => x.ID == romaneio.ID && x.EmpresaID == usuario.EmpresaID);
                        if (entity == null)
                            throw new Exception("Romaneio não encontrado");

                        entity.DataEntrega = romaneio.DataEntrega;
                        entity.DataEntregaHora = romaneio.DataEntregaHora;
                        entity.PessoaID = romaneio.PessoaID;
                        entity.Observacao = romaneio.Observacao;

                        // Stored items whose ID is absent from the posted list are removed, and
                        // their orders lose deliverer and delivery moment. The loop runs backwards
                        // so that any shrinking of the collection during Remove only affects
                        // positions already visited.
                        for (int i = entity.RomaneioItem.Count - 1; i >= 0; i--)
                        {
                            if (romaneio.RomaneioItem.All(x => x.ID != entity.RomaneioItem.ElementAt(i).ID))
                            {
                                var movimentoId = entity.RomaneioItem.ElementAt(i).MovimentoID;
                                var movimento = movimentoRepository.ObterVendaPorId(movimentoId, usuario.EmpresaID);
                                if (movimento == null)
                                    throw new Exception("Movimento não encontrado");

                                movimento.EntregadorID = null;
                                movimento.Entrega = null;

                                context.RomaneioItem.Remove(entity.RomaneioItem.ElementAt(i));
                            }
                        }

                        foreach (var itemRomaneio in romaneio.RomaneioItem)
                        {
                            // Posted items with ID 0 become new RomaneioItem rows; items with an
                            // ID are matched to the stored ones, and an ID not present in the
                            // stored run gives null and is skipped.
                            var romaneioItem = itemRomaneio.ID == 0 ? new RomaneioItem() : entity.RomaneioItem.FirstOrDefault(x => x.ID == itemRomaneio.ID);

                            if (romaneioItem != null)
                            {
                                // Fields are copied onto both new and matched items, so an
                                // existing item can be repointed to another order; only the new
                                // ones are added to the collection.
                                romaneioItem.RomaneioID = entity.ID;
                                romaneioItem.MovimentoID = itemRomaneio.MovimentoID;
                                romaneioItem.Endereco = itemRomaneio.Endereco;
                                romaneioItem.Observacao = itemRomaneio.Observacao;
                                romaneioItem.PesoTotal = itemRomaneio.PesoTotal;

                                if (itemRomaneio.ID == 0)
                                    entity.RomaneioItem.Add(romaneioItem);
                            }
                        }
                        // One call saves the removals, the item changes and the order updates from
                        // the first loop, all inside the transaction.
                        context.SaveChanges(usuario);
                    }

                    // Commit is reached only when no step threw; on an exception the transaction
                    // is disposed without commit, which rolls it back.
                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    // The new Exception carries only the message built by
                    // InnerException.Exception, not the original exception as its inner exception
                    // or its type, so callers can tell failures apart only by text.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes a run after the Excluir permission check, first clearing deliverer and delivery
        /// moment on each order named by its items. The passed run must have its RomaneioItem
        /// loaded, since only those items' orders are cleared, and it is removed through the shared
        /// context with one SaveChanges.
        /// </summary>
        public override void Excluir(Romaneio romaneio, Usuario usuario)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Romaneio/Excluir"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    var movimentoRepository = new MovimentoRepository(context);
                    foreach (var item in romaneio.RomaneioItem)
                    {
                        var movimento = movimentoRepository.ObterVendaPorId(item.MovimentoID, usuario.EmpresaID);
                        if (movimento == null)
                            throw new Exception("Movimento não encontrado");

                        movimento.EntregadorID = null;
                        movimento.Entrega = null;
                    }

                    context.Romaneio.Remove(romaneio);
                    context.SaveChanges(usuario);
                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Marks an existing run as departed (Situacao 1) with deliverer, date, hour and departure
        /// kilometres, and moves every order on it to Status 3 with a MovimentoSituacao history row
        /// stamped with the user and the current time. The changes are made on the passed romaneio
        /// object itself.
        /// </summary>
        public void SaiuParaEntrega(Romaneio romaneio, long transportadorId, DateTime dataEntrega, TimeSpan horaEntrega, long kmSaida, Usuario usuario)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepository = new AutorizacaoRepository(context);

                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Romaneio/SaiuParaEntrega"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    romaneio.Situacao = 1;
                    romaneio.PessoaID = transportadorId;
                    romaneio.DataEntrega = dataEntrega;
                    romaneio.DataEntregaHora = horaEntrega;
                    romaneio.KMSaida = kmSaida;

                    var movimentoRepository = new MovimentoRepository(context);
                    foreach (var item in romaneio.RomaneioItem)
                    {
                        var movimento = movimentoRepository.ObterVendaPorId(item.MovimentoID, usuario.EmpresaID);
                        if (movimento == null)
                            throw new Exception("Movimento não encontrado");

                        movimento.EntregadorID = romaneio.PessoaID;
                        movimento.Entrega = Convert.ToDateTime(romaneio.DataEntrega.ToShortDateString() + " " + (romaneio.DataEntregaHora).ToString(@"hh\:mm"));
                        movimento.Status = 3;

                        // Situacao is read from movimento.Status right after it was set above, so
                        // the history row records 3.
                        var movimentoSituacao = new MovimentoSituacao
                        {
                            Data = DateTime.Now,
                            Situacao = movimento.Status.Value,
                            MovimentoID = movimento.ID,
                            UsuarioID = usuario.Id
                        };

                        movimento.MovimentoSituacao.Add(movimentoSituacao);
                    }
                    context.SaveChanges(usuario);
                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Records the check of a returned run: return date and hour are required, the stored run
        /// of the user's company gets Situacao 2 with return data, notes and arrival kilometres,
        /// and each posted item's status and notes are copied to the stored item for the same
        /// order.
        /// </summary>
        public void Conferencia(Romaneio romaneio, Usuario usuario)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepository = new AutorizacaoRepository(context);

                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Romaneio/Conferencia"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    if (romaneio.DataRetorno == null)
                        throw new Exception("Campo Data Retorno Obrigatório");

                    if (romaneio.DataRetornoHora == null)
                        throw new Exception("Campo Hora Retorno Obrigatório");

                    var entity = context.Romaneio.FirstOrDefault(x => x.ID == romaneio.ID && x.EmpresaID == usuario.EmpresaID);
                    if (entity == null)
                        throw new Exception("Romaneio não encontrado");

                    entity.Situacao = 2;
                    entity.DataRetorno = romaneio.DataRetorno;
                    entity.DataRetornoHora = romaneio.DataRetornoHora;
                    entity.Observacao = romaneio.Observacao;
                    entity.KMChegada = romaneio.KMChegada;

                    var movimentoRepository = new MovimentoRepository(context);
                    foreach (var item in romaneio.RomaneioItem)
                    {
                        var movimento = movimentoRepository.ObterVendaPorId(item.MovimentoID, usuario.EmpresaID);
                        if (movimento == null)
                            throw new Exception("Movimento não encontrado");

                        // Status 0 means no status was chosen, and the whole check is refused
                        // naming that order's code. Status 4 also detaches the order from
                        // deliverer and delivery moment; other statuses leave the order itself
                        // untouched.
                        if (item.Status == 0)
                            throw new Exception("Selecione o status do movimento de nº " + movimento.Codigo);

                        if (item.Status == 4)
                        {
                            movimento.EntregadorID = null;
                            movimento.Entrega = null;
                        }

                        // Stored items are matched by MovimentoID rather than by item ID, so a
                        // posted order absent from the stored run aborts the check.
                        var romaneiEntity = entity.RomaneioItem.FirstOrDefault(x => x.MovimentoID == movimento.ID);
                        if (romaneiEntity == null)
                            throw new Exception("Movimento não encontrado");

                        romaneiEntity.Status = item.Status;
                        romaneiEntity.Observacao = item.Observacao;
                    }

                    context.SaveChanges(usuario);
                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates and dispatches a run in one step, with no permission check: the run gets the
        /// user's company and establishment, Situacao 1, deliverer, date, hour, departure
        /// kilometres and the next code, and each order is loaded with ObterEncomendaPorId and
        /// moved to Status 3.
        /// </summary>
        public void NovoSaiuParaEntrega(Romaneio romaneio, long transportadorId, DateTime dataEntrega, TimeSpan horaEntrega, long kmSaida, Usuario usuario)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    if (!romaneio.RomaneioItem.Any())
                        throw new Exception("Nenhum movimento encontrado");

                    romaneio.EmpresaID = usuario.EmpresaID;
                    romaneio.EstabelecimentoID = usuario.EstabelecimentoID;
                    romaneio.Situacao = 1;
                    romaneio.PessoaID = transportadorId;
                    romaneio.DataEntrega = dataEntrega;
                    romaneio.DataEntregaHora = horaEntrega;
                    romaneio.KMSaida = kmSaida;
                    romaneio.Codigo = ObterProximoCodigo(usuario.EmpresaID, usuario.EstabelecimentoID).ToString();

                    // Adding the run before the loop lets the single SaveChanges at the end insert
                    // it together with its items and the order changes.
                    context.Romaneio.Add(romaneio);

                    var movimentoRepository = new MovimentoRepository(context);
                    foreach (var item in romaneio.RomaneioItem)
                    {
                        var movimento = movimentoRepository.ObterEncomendaPorId(item.MovimentoID, usuario.EmpresaID);
                        if (movimento == null)
                            throw new Exception("Movimento não encontrado");

                        // Orders with Modalidade 3 and AtendimentoTipo 1 are refused; the message
                        // says they are picked up at the establishment. The first refused order
                        // aborts the whole run.
                        if (movimento.Modalidade == 3 && movimento.AtendimentoTipo == 1)
                            throw new Exception(string.Format("A encomenda do código {0} não pode ser colocada para saiu para entrega, porque ela será retirada no estabelecimento!", movimento.Codigo));

                        movimento.EntregadorID = romaneio.PessoaID;
                        movimento.Entrega = Convert.ToDateTime(romaneio.DataEntrega.ToShortDateString() + " " + (romaneio.DataEntregaHora).ToString(@"hh\:mm"));
                        movimento.Status = 3;

                        // Each order gets a 'Saiu para entrega' log row; usuario.PessoaID must
                        // have a value, since .Value throws InvalidOperationException on null.
                        var movimentoLog = new MovimentoLog
                        {
                            GUID = Guid.NewGuid(),
                            Inclusao = DateTime.Now,
                            Edicao = DateTime.Now,
                            MovimentoID = movimento.ID,
                            PessoaID = usuario.PessoaID.Value,
                            Descricao = "Saiu para entrega"
                        };
                        movimento.MovimentoLog.Add(movimentoLog);

                        // Only the first marketplace order linked to this order is found and moved
                        // to Situacao 6.
                        var marketplacepedido = context.MarketPlacePedido.FirstOrDefault(w => w.MovimentoID != null && w.MovimentoID.Value == movimento.ID);

                        if (marketplacepedido != null) // Se for marketplace atualiza a situação para A CAMINHO
                        {
                            marketplacepedido.Situacao = 6;

                            // With WhatsApp tracking on for the marketplace, a one-recipient list
                            // with the customer's name and phone is built, the deliverer's
                            // nickname or name is read untracked (empty when not found), and the
                            // text from MalaDiretaRepository.Pedido is passed to
                            // MalaDiretaRepository.Salvar.
                            if (marketplacepedido.MarketPlace != null && marketplacepedido.MarketPlace.AcompanhamentoWhatsapp)
                            {
                                var malaDiretaRepository = new MalaDiretaRepository(context);
                                var mala = new List<MalaDiretaViewModel>();
                                mala.Add(new MalaDiretaViewModel
                                {
                                    Nome = marketplacepedido.ClienteNome,
                                    Telefone = marketplacepedido.Telefone
                                });

                                var entregador = context.Pessoa.AsNoTracking().FirstOrDefault(f => f.ID == movimento.EntregadorID.Value);
                                string Entregador = entregador != null ? entregador.ApelidoOuNome : "";

                                var msg = malaDiretaRepository.Pedido(usuario, marketplacepedido, "SAIU PARA ENTREGA", movimento.PrevisaoEntrega, Entregador);

                                malaDiretaRepository.Salvar(msg.ToString(), "", mala, usuario);
                            }
                        }

                        var movimentoSituacao = new MovimentoSituacao
                        {
                            Data = DateTime.Now,
                            Situacao = movimento.Status.Value,
                            MovimentoID = movimento.ID,
                            UsuarioID = usuario.Id
                        };

                        movimento.MovimentoSituacao.Add(movimentoSituacao);

                        // This query goes to the database, so it finds an item saved on an earlier
                        // run, not the one just added. That item gets Status 3, and when its run
                        // holds only this one item, that run's Situacao becomes 4.
                        var romaneiEntity = context.RomaneioItem.FirstOrDefault(f => f.MovimentoID == movimento.ID);
                        if (romaneiEntity != null)
                        {
                            romaneiEntity.Status = 3;
                            if (romaneiEntity.Romaneio.RomaneioItem.Count == 1)
                                romaneiEntity.Romaneio.Situacao = 4;
                        }
                    }

                    context.SaveChanges(usuario);
                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Marks a run of the user's company as returned (Situacao 3) with the current date and
        /// minute; runs already returned or already checked (2) are refused. Every order moves to
        /// Status 4, its marketplace orders to Situacao 13, and a Status 4 history row is added; an
        /// order whose Situacao is 1 then moves on to Status 5.
        /// </summary>
        public void Retornado(long id, Usuario usuario)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    var romaneio = context.Romaneio.FirstOrDefault(x => x.ID == id && x.EmpresaID == usuario.EmpresaID);
                    if (romaneio == null)
                        throw new Exception("Romaneio não encontrado");

                    if (romaneio.Situacao == 3)
                        throw new Exception("Já se encontra retornado");

                    if (romaneio.Situacao == 2)
                        throw new Exception("Já se encontra conferido");

                    romaneio.Situacao = 3;
                    romaneio.DataRetorno = DateTime.Now;
                    // Formatting the current time as 'HH:mm' and parsing it back keeps hours and
                    // minutes only: 14:05:42 becomes 14:05.
                    romaneio.DataRetornoHora = TimeSpan.Parse(DateTime.Now.ToString("HH:mm"));

                    foreach (var romaneioItem in romaneio.RomaneioItem)
                    {
                        romaneioItem.Movimento.Status = 4;

                        foreach (var marketplace in romaneioItem.Movimento.MarketPlacePedido)
                        {
                            marketplace.Situacao = 13;
                        }


                        var movimentoSituacao = new MovimentoSituacao
                        {
                            Inclusao = DateTime.Now,
                            Edicao = DateTime.Now,
                            GUID = Guid.NewGuid(),
                            Data = DateTime.Now,
                            Situacao = 4,
                            MovimentoID = romaneioItem.Movimento.ID,
                            UsuarioID = usuario.Id
                        };

                        romaneioItem.Movimento.MovimentoSituacao.Add(movimentoSituacao);

                        // The history row above was written with 4, so the final Status 5 of these
                        // orders gets no history row of its own here.
                        if (romaneioItem.Movimento.Situacao == 1)
                            romaneioItem.Movimento.Status = 5;
                    }

                    context.SaveChanges(usuario);
                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Closes the orders of a run against the payments typed for the whole run. It needs the
        /// company's control panel with a sale chart-of-accounts entry and an open cash register
        /// for the user's person and caixaTipo. The amount due must match the payments within 0.02;
        /// the payments are then split over the orders in list order, each order is tied to the
        /// cash register and gets its accounts generated, and the run becomes Conferido.
        /// </summary>
        public void MovimentosFechar(long id, List<MovimentoFormaPagamento> formaPagamentos, Usuario usuario, byte caixaTipo = 0)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    var romaneio = context.Romaneio.FirstOrDefault(x => x.ID == id && x.EmpresaID == usuario.EmpresaID);
                    if (romaneio == null)
                        throw new Exception("Romaneio não encontrado");

                    if (romaneio.Situacao == 2)
                        throw new Exception("Já se encontra conferido");

                    var painelControleRepository = new PainelControleRepository(context);
                    var painelControle = painelControleRepository.ObterPorEmpresa(usuario.EmpresaID);
                    if (painelControle == null)
                        throw new Exception("Painel de Controle não configurado");

                    if (painelControle.PainelControleMovimentacao == null || !painelControle.PainelControleMovimentacao.VendaPlanoContaID.HasValue)
                        throw new Exception("Plano de Conta da Venda não configurado no Painel de Controle");

                    var VendaPlanoContaID = painelControle.PainelControleMovimentacao.VendaPlanoContaID.Value;
                    var planoContaRepository = new PlanoContaRepository(context);
                    var vendaPlanoContaID = planoContaRepository.ObterPorId(VendaPlanoContaID);
                    // The panel was fetched by the user's company, so the EmpresaID comparison
                    // repeats that filter; a chart entry missing from the database gives the same
                    // message as an unconfigured one.
                    if (vendaPlanoContaID == null || painelControle.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Plano de Conta da Venda não configurado no Painel de Controle");

                    var caixaRepsitory = new CaixaRepository(context);
                    var caixa = caixaRepsitory.GetCaixaAbertoPorPessoa(usuario.PessoaID.Value, usuario.EmpresaID, caixaTipo);
                    if (caixa == null)
                        throw new Exception("Caixa não encontrado");

                    // An empty list is refused here before formaPagamentos[0] is read below.
                    if (!formaPagamentos.Any())
                        throw new Exception("Digite os valores dos pagamentos");
                    
                    // The amount due is each order's total minus its paid payment lines. The
                    // check below compares this against the payments typed for the whole run.
                    var totalAtual = romaneio.RomaneioItem.Sum(x => 
                        x.Movimento.Total - x.Movimento.MovimentoFormaPagamento.Where(y => y.Pago).Sum(y => y.Valor));

                    // A difference of up to 0.02 either way is accepted: 100.00 due with payments
                    // of 99.99 or 100.02 passes, while 99.97 fails. The split below then leaves
                    // that difference unassigned, so a short total leaves the last order slightly
                    // under-covered and an excess stays as unused Total on the last payment.
                    var totalFormaPagamento = formaPagamentos.Sum(x => x.Total);
                    if (totalAtual != totalFormaPagamento)
                    {
                        if (totalAtual > totalFormaPagamento)
                        {
                            if ((totalAtual - totalFormaPagamento) > 0.02m)
                                throw new Exception("Total pagamento diferente do Total de movimentos");
                        }
                        else if (totalFormaPagamento > totalAtual)
                        {
                            if ((totalFormaPagamento - totalAtual) > 0.02m)
                                throw new Exception("Total pagamento diferente do Total de movimentos");
                        }
                    }
                    // A return moment is filled in only when the run has none yet, such as a run
                    // closed without going through Retornado.
                    if (!romaneio.DataRetorno.HasValue)
                    {
                        romaneio.DataRetorno = DateTime.Now;
                        romaneio.DataRetornoHora = TimeSpan.Parse(DateTime.Now.ToString("HH:mm"));
                    }

                    // index and formaPagamento track the payment being consumed; both advance here
                    // and, through ref, inside VerificaPagamentos, and the Total of the caller's
                    // payment objects shrinks as amounts are assigned.
                    var index = 0;
                    var formaPagamento = formaPagamentos[index];

                    var movimentoRepository = new MovimentoRepository(context);

                    // Orders with Status 6 are skipped entirely, while a cancelled order (Situacao
                    // 2) aborts the whole close.
                    foreach (var romaneioItem in romaneio.RomaneioItem.Where(x => x.Movimento.Status != 6))
                    {
                        var movimento = romaneioItem.Movimento;
                        if (movimento.Situacao == 2) //cancelado
                            throw new Exception("Venda se encontra cancelada");

                        // The order is tied to the open cash register, set to Situacao 1 and
                        // Status 5, and stamped with the closing user.
                        movimento.Caixa = caixa;
                        movimento.CaixaID = caixa.ID;
                        movimento.Situacao = 1;
                        movimento.Status = 5;
                        movimento.UsuarioAutorizadoID = usuario.Id;

                        // Unpaid payment lines are discarded, iterating backwards as in Salvar;
                        // lines already paid stay and reduce the remainder.
                        for (int i = movimento.MovimentoFormaPagamento.Count - 1; i >= 0; i--)
                        {
                            if (!movimento.MovimentoFormaPagamento.ElementAt(i).Pago)
                                context.MovimentoFormaPagamento.Remove(movimento.MovimentoFormaPagamento.ElementAt(i));
                        }

                        var totalPagoMov = movimento.MovimentoFormaPagamento.Where(x => x.Pago == true).Sum(x => x.Valor);
                        // Example with payments 60 and 50 and orders owing 30 and 80: the first
                        // order takes 30 from the 60, leaving 30; the second owes more, so
                        // VerificaPagamentos assigns those 30, moves to the 50 and assigns all of
                        // it, covering 80 with two lines.
                        decimal restante = movimento.Total - totalPagoMov;

                        if (formaPagamento.Total == restante)
                        {
                            movimento.MovimentoFormaPagamento.Add(AdicionarFormaPagamentoPeloMovimento(formaPagamento, restante));
                            formaPagamento.Total = 0;
                        }
                        else if (restante > formaPagamento.Total)
                        {
                            VerificaPagamentos(ref formaPagamentos, ref formaPagamento, ref movimento, ref index, restante);
                        }
                        else if (formaPagamento.Total > restante)
                        {
                            movimento.MovimentoFormaPagamento.Add(AdicionarFormaPagamentoPeloMovimento(formaPagamento, restante));
                            formaPagamento.Total -= restante;
                        }
                        // The payment advances only when used up and another one exists, so an
                        // exhausted last payment stays current with Total 0.
                        if (formaPagamento.Total == 0 && formaPagamentos.Count > index + 1)
                        {
                            index++;
                            formaPagamento = formaPagamentos[index];
                        }

                        // Called once for each closed order, after its payment lines are rebuilt,
                        // with the sale chart entry from the panel and a new CentroResultado.
                        movimentoRepository.GeraContasVendas(movimento, vendaPlanoContaID, new CentroResultado(), usuario, true, false, false);
                    }

                    // The guard at the top refuses runs with Situacao 2, which its message calls
                    // conferido; here the run is marked through the enum value Conferido.
                    romaneio.Situacao = (byte)Enumerador.Movimentacao.RomaneioSituacao.Conferido;

                    context.SaveChanges(usuario);

                    dbContextTransaction.Commit();
                }
                catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
                {
                    // Validation failures become one message listing each property and error as '-
                    // Campo: "X", Erro: "Y"' entries joined with no separator; unlike the catch
                    // below, this message is not passed through InnerException.Exception.
                    string msg = "";
                    foreach (var validationErrors in dbEx.EntityValidationErrors)
                    {
                        foreach (var validationError in validationErrors.ValidationErrors)
                        {
                            msg += string.Format("- Campo: \"{0}\", Erro: \"{1}\"",
                                validationError.PropertyName,
                                validationError.ErrorMessage);
                        }
                    }
                    throw new Exception(msg);
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Assigns one order's remaining amount across successive payments. ref lets it replace the
        /// caller's current payment and index when a payment runs out, so the next order continues
        /// from the right payment; each recursive call moves one payment forward and stops once the
        /// amount is covered or no payment is left.
        /// </summary>
        public void VerificaPagamentos(ref List<MovimentoFormaPagamento> formaPagamentos, ref MovimentoFormaPagamento formaPagamento,
            ref Movimento movimento, ref int formaIndice, decimal restante)
        {
            // Returns without any change when nothing is left to assign.
            if (restante == 0)
                return;

            if (formaPagamento.Total == restante)
            {
                movimento.MovimentoFormaPagamento.Add(AdicionarFormaPagamentoPeloMovimento(formaPagamento, restante));
                formaPagamento.Total = 0;
            }
            else if (restante > formaPagamento.Total)
            {
                // When the payment cannot cover the remainder, all of it goes to this order and
                // the rest is carried into the recursive call with the next payment; with no next
                // payment the order stays partly uncovered.
                restante -= formaPagamento.Total;

                movimento.MovimentoFormaPagamento.Add(AdicionarFormaPagamentoPeloMovimento(formaPagamento, formaPagamento.Total));
                formaPagamento.Total = 0;

                if (formaPagamentos.Count > formaIndice + 1)
                {
                    formaIndice++;
                    formaPagamento = formaPagamentos[formaIndice];
                    VerificaPagamentos(ref formaPagamentos, ref formaPagamento, ref movimento, ref formaIndice, restante);
                }
            }
            else if (formaPagamento.Total > restante)
            {
                movimento.MovimentoFormaPagamento.Add(AdicionarFormaPagamentoPeloMovimento(formaPagamento, restante));
                formaPagamento.Total -= restante;
            }

            // Same advance rule as in MovimentosFechar; after a recursive call it applies to
            // whichever payment the recursion left current.
            if (formaPagamento.Total == 0 && formaPagamentos.Count > formaIndice + 1)
            {
                formaIndice++;
                formaPagamento = formaPagamentos[formaIndice];
            }
        }

        /// <summary>
        /// Builds a new payment line from a typed payment, with Valor and Total both set to the
        /// assigned amount and the form, bank, document, security code, NSU and number copied.
        /// CondicaoPagamentoID is copied only when the typed payment has one, otherwise the new
        /// line keeps its default.
        /// </summary>
        public MovimentoFormaPagamento AdicionarFormaPagamentoPeloMovimento(MovimentoFormaPagamento formaPagamento, decimal valor)
        {
            var model = new MovimentoFormaPagamento();
            model.FormaPagamentoID = formaPagamento.FormaPagamentoID;
            model.Valor = valor;
            model.Total = valor;
            model.BancoAgencia = formaPagamento.BancoAgencia;
            model.BancoAgenciaDV = formaPagamento.BancoAgenciaDV;
            model.BancoConta = formaPagamento.BancoConta;
            model.BancoContaDV = formaPagamento.BancoContaDV;
            model.CNPJCPF = formaPagamento.CNPJCPF;
            model.CodigoSeguranca = formaPagamento.CodigoSeguranca;
            model.NSU = formaPagamento.NSU;
            model.Numero = formaPagamento.Numero;
            if (formaPagamento.CondicaoPagamentoID != null)
                model.CondicaoPagamentoID = formaPagamento.CondicaoPagamentoID.Value;
            return model;
        }

        /// <summary>
        /// Sets Situacao 2 on the passed run and saves through the parameterless SaveChanges,
        /// without a user and without a permission check; the object must be tracked by this
        /// context for the change to be written.
        /// </summary>
        public void AtualizarParaConferido(Romaneio romaneio)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    romaneio.Situacao = 2;

                    this.context.SaveChanges();
                    dbContextTransaction.Commit();
                }
                catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
                {
                    // Same validation message format as in MovimentosFechar.
                    string msg = "";
                    foreach (var validationErrors in dbEx.EntityValidationErrors)
                    {
                        foreach (var validationError in validationErrors.ValidationErrors)
                        {
                            msg += string.Format("- Campo: \"{0}\", Erro: \"{1}\"",
                                validationError.PropertyName,
                                validationError.ErrorMessage);
                        }
                    }
                    throw new Exception(msg);
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Changes the deliverer of a run of the user's company and re-stamps its orders with the
        /// new deliverer, delivery moment and Status 3, moving linked marketplace orders to
        /// Situacao 6. It opens no transaction, reports expected failures through result.Message
        /// without setting Success, and throws only on unexpected errors.
        /// </summary>
        public GenericResult<Romaneio> AlterarSaiuParaEntrega(long romaneioId, long transportadorId, Usuario usuario)
        {
            var result = new GenericResult<Romaneio>();
            try
            {
                var romaneio = context.Romaneio
                    .FirstOrDefault(f => f.ID == romaneioId && f.EmpresaID == usuario.EmpresaID);

                if (romaneio == null)
                {
                    result.Message = "Entrega não encontrada";
                    return result;
                }
                // Only a returned run is refused here; a checked or cancelled run can still change
                // deliverer.
                if (romaneio.Situacao == 3) //retornado
                {
                    result.Message = "Esta entrega já se encontra retornado!";
                    return result;
                }

                romaneio.Edicao = DateTime.Now;
                romaneio.PessoaID = transportadorId;

                var movimentoRepository = new MovimentoRepository(context);
                foreach (var item in romaneio.RomaneioItem)
                {
                    var movimento = movimentoRepository.ObterEncomendaPorId(item.MovimentoID, usuario.EmpresaID);
                    // An early return skips SaveChanges, but edits already made to the run and
                    // earlier orders stay pending in the shared context and would be written by
                    // its next SaveChanges.
                    if (movimento == null)
                    {
                        result.Message = "Movimento não encontrado";
                        return result;
                    }

                    if (movimento.Modalidade == 3 && movimento.AtendimentoTipo == 1)
                    {
                        result.Message = string.Format("A encomenda do código {0} não pode ser colocada para saiu para entrega, porque ela será retirada no estabelecimento!", movimento.Codigo);
                        return result;
                    }

                    movimento.EntregadorID = romaneio.PessoaID;
                    movimento.Entrega = Convert.ToDateTime(romaneio.DataEntrega.ToShortDateString() + " " + (romaneio.DataEntregaHora).ToString(@"hh\:mm"));
                    movimento.Status = 3;

                    var marketplacepedido = context.MarketPlacePedido.FirstOrDefault(w => w.MovimentoID != null && w.MovimentoID.Value == movimento.ID);

                    if (marketplacepedido != null) // Se for marketplace atualiza a situação para A CAMINHO
                    {
                        marketplacepedido.Situacao = 6;
                    }
                }
                context.SaveChanges(usuario);
                result.Result = romaneio;
                result.Success = true;
            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }
            return result;
        }

        /// <summary>
        /// Marks a run of the user's company as cancelled (Situacao 4) unless it is returned; its
        /// orders and their deliverer data are not changed here. Like AlterarSaiuParaEntrega, it
        /// works without a transaction and reports expected failures through result.Message.
        /// </summary>
        public GenericResult<Romaneio> Cancelar(long romaneioId, Usuario usuario)
        {
            var result = new GenericResult<Romaneio>();
            try
            {
                var romaneio = context.Romaneio
                    .FirstOrDefault(f => f.ID == romaneioId && f.EmpresaID == usuario.EmpresaID);

                if (romaneio == null)
                {
                    result.Message = "Entrega não encontrada";
                    return result;
                }
                if (romaneio.Situacao == 3) //retornado
                {
                    result.Message = "Esta entrega já se encontra retornado!";
                    return result;
                }

                romaneio.Edicao = DateTime.Now;
                romaneio.Situacao = 4; //cancelado

                context.SaveChanges(usuario);
                result.Result = romaneio;
                result.Success = true;
            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }
            return result;
        }
    }
}
