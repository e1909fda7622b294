/*
 * Reads and writes transfers between financial accounts (TransferenciaConta) through the shared
 * Entity Framework context. The read queries filter by company, whole-day period, account, cash
 * register (caixa), nature and sync status. The write methods (Salvar, Autorizar,
 * ExcluirTransferenciaConta, Cancelar) each open a database transaction, check permissions through
 * AutorizacaoRepository and check ownership against usuario.EmpresaID, then commit with one
 * context.Save. A new transfer starts as Autorizado or Aberto depending on the user's permission.
 * Aberto can be authorized or deleted, and Autorizado can be cancelled. Authorizing posts a pair
 * of Conferencia entries, and cancelling posts the same pair with the sides reversed.
 */
using Infra.Resource;
using Models.dbo;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Movimentacao;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.Financeiro
{
    /// <summary>
    /// Every query and write goes through the protected context inherited from GenericRepository,
    /// so entities loaded with tracking are saved by any later context.Save on that same context.
    /// </summary>
    public class TransferenciaContaRepository : GenericRepository<TransferenciaConta>
    {
        public TransferenciaContaRepository(Models.EntitiesContext context) : base(context)
        {

        }

        public List<TransferenciaConta> GetPeriodoPorData(DateTime inicio, DateTime fim, int empresaId)
        {
            // Widens the range to whole days: inicio becomes midnight and fim becomes
            // 23:59:59.997. The value .997 is used because SQL Server datetime stores time in
            // steps of about 3 ms, so .999 would round up to the next midnight.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // AsNoTracking returns detached entities, so changes made to the returned list are not
            // saved by a later context.Save. Both ends of the range are inclusive.
            return context.TransferenciaConta.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0).ToList();
        }

        /// <summary>
        /// This filters on the cancellation date, not on Data, so a transfer created earlier but
        /// cancelled inside the range is returned. Rows with a null CanceladoData are never
        /// returned.
        /// </summary>
        public List<TransferenciaConta> GetPeriodoPorDataCancelado(DateTime inicio, DateTime fim, int empresaId)
        {
            // The bounds are normalized to whole days exactly as in GetPeriodoPorData.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // The null check on CanceladoData comes first so that .Value is read only for
            // cancelled rows.
            return context.TransferenciaConta.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.CanceladoData != null && x.CanceladoData.Value.CompareTo(dataInicio) >= 0 && x.CanceladoData.Value.CompareTo(datafim) <= 0).ToList();
        }

        /// <summary>
        /// Unlike the period queries, this one has no AsNoTracking, so the returned entities stay
        /// tracked and edits to them are saved by the next context.Save.
        /// </summary>
        public List<TransferenciaConta> ObterTodasSangriaPorCaixa(long caixaId, int empresaId)
        {
            // CaixaID is nullable, so rows with no cash register are excluded before CaixaID.Value
            // is compared. Only the Sangria nature is kept.
            return context.TransferenciaConta.Where(x => x.CaixaID != null && x.EmpresaID == empresaId && x.CaixaID.Value == caixaId
                && x.Natureza == (byte)Enumerador.Financeiro.TransferenciaContaNatureza.Sangria).ToList();
        }

        /// <summary>
        /// This returns only Sangria rows whose SincronizacaoStatus is still 0. It eagerly loads
        /// the destination account and the Caixa so callers can read those navigation properties
        /// without further queries.
        /// </summary>
        public List<TransferenciaConta> ObterTodasSangriaPorCaixaFaltandoSincronizar(long caixaId, int empresaId)
        {
            return context.TransferenciaConta.Include(x => x.ContaFinanceiraDestino).Include(x => x.Caixa).Where(x => x.CaixaID != null && x.EmpresaID == empresaId && x.CaixaID.Value == caixaId
                && x.Natureza == (byte)Enumerador.Financeiro.TransferenciaContaNatureza.Sangria && x.SincronizacaoStatus == 0).ToList();
        }

        /// <summary>
        /// This is the same as ObterTodasSangriaPorCaixa, but it keeps the Suprimento nature
        /// instead. The entities are also tracked.
        /// </summary>
        public List<TransferenciaConta> ObterTodasSuprimentoPorCaixa(long caixaId, int empresaId)
        {
            return context.TransferenciaConta.Where(x => x.CaixaID != null && x.EmpresaID == empresaId && x.CaixaID.Value == caixaId
                && x.Natureza == (byte)Enumerador.Financeiro.TransferenciaContaNatureza.Suprimento).ToList();
        }        

        /// <summary>
        /// This returns unsynced Suprimento rows. It loads the origin account, while the Sangria
        /// version loads the destination account.
        /// </summary>
        public List<TransferenciaConta> ObterTodasSuprimentoPorCaixaFaltandoSincronizar(long caixaId, int empresaId)
        {
            return context.TransferenciaConta.Include(x => x.ContaFinanceiraOrigem).Include(x => x.Caixa).Where(x => x.CaixaID != null && x.EmpresaID == empresaId && x.CaixaID.Value == caixaId
                && x.Natureza == (byte)Enumerador.Financeiro.TransferenciaContaNatureza.Suprimento && x.SincronizacaoStatus == 0).ToList();
        }

        /// <summary>
        /// Both natures are matched in one query, so a caixa with two sangrias and one suprimento
        /// yields three rows. Any other Natureza value is excluded.
        /// </summary>
        public List<TransferenciaConta> ObterTodasSangriaOuSuprimentoPorCaixa(long caixaId, int empresaId)
        {
            return context.TransferenciaConta.Where(x => x.CaixaID != null && x.EmpresaID == empresaId && x.CaixaID.Value == caixaId
                && (x.Natureza == (byte)Enumerador.Financeiro.TransferenciaContaNatureza.Sangria || x.Natureza == (byte)Enumerador.Financeiro.TransferenciaContaNatureza.Suprimento)).ToList();
        }

        /// <summary>
        /// A transfer matches when the account is on either side, origin or destination, so an
        /// account's outgoing and incoming movements are returned together. Only Autorizado rows
        /// inside the whole-day range count.
        /// </summary>
        public List<TransferenciaConta> ObterPorPeriodoPorContaFinanceiraOrigemDestinoAutorizado(DateTime inicio, DateTime fim, int empresaId, int contaFinanceiraId)
        {
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            return context.TransferenciaConta.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0 && (x.ContaFinanceiraOrigemID == contaFinanceiraId || x.ContaFinanceiraDestinoID == contaFinanceiraId) && x.Situacao == (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Autorizado).ToList();
        }

        /// <summary>
        /// This overload takes a long account id and has no company filter. It also drops transfers
        /// already tied to a reconciled bank reconciliation.
        /// </summary>
        public List<TransferenciaConta> ObterPorPeriodoPorContaFinanceiraOrigemDestinoAutorizado(DateTime inicio, DateTime fim, long contaFinanceiraId)
        {
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // AddRange enumerates the reference query at once, so the ids of every reconciled
            // transfer are loaded into memory before the main query runs. The list is not narrowed
            // by account or period.
            List<long> ids = new List<long>();
            // A reference counts only when its parent ConciliacaoBancaria is Conciliado and it
            // points to a transfer. A reference with a null TransferenciaContaID is skipped before
            // .Value is read.
            ids.AddRange(context.ConciliacaoBancariaTransacaoReferencia.Where(c =>
                    c.ConciliacaoBancariaTransacao.ConciliacaoBancaria.Situacao == (byte)Enumerador.Financeiro.ConciliacaoBancariaSituacao.Conciliado &&
                    c.TransferenciaContaID != null).Select(s => s.TransferenciaContaID.Value));
            // ids.Contains is translated into a NOT IN list on the SQL side. For example, if ids
            // holds 5 and 9, a transfer with ID 9 inside the period is excluded even when it is
            // authorized. If ids is empty, the filter keeps every row.
            return context.TransferenciaConta.AsNoTracking().Where(x => x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0 && (x.ContaFinanceiraOrigemID == contaFinanceiraId || x.ContaFinanceiraDestinoID == contaFinanceiraId) && x.Situacao == (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Autorizado && !ids.Contains(x.ID)).ToList();
        }

        /// <summary>
        /// There is no date range here. It returns every Autorizado or Cancelado transfer touching
        /// the account on either side within the company, and rows in any other Situacao are left
        /// out.
        /// </summary>
        public List<TransferenciaConta> ObterPorContaFinanceiraOrigemDestinoAutorizadoOuCancelado(int empresaId, int contaFinanceiraId)
        {
            return context.TransferenciaConta.AsNoTracking().Where(x => x.EmpresaID == empresaId && (x.ContaFinanceiraOrigemID == contaFinanceiraId || x.ContaFinanceiraDestinoID == contaFinanceiraId) && (x.Situacao == (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Autorizado || x.Situacao == (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Cancelado)).ToList();
        }

        /// <summary>
        /// This returns all authorized transfers of the company regardless of account or date, as
        /// detached entities.
        /// </summary>
        public List<TransferenciaConta> ObterTodosPorEmpresaAutorizado(int empresaId)
        {
            return context.TransferenciaConta.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Situacao == (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Autorizado).ToList();
        }

        /// <summary>
        /// Only a new model (ID == 0) is validated and inserted. For an existing ID the whole block
        /// is skipped, and the method just saves whatever changes are pending in the context and
        /// commits.
        /// </summary>
        public void Salvar(TransferenciaConta model, Usuario usuario)
        {
            using (System.Data.Entity.DbContextTransaction dbTran = context.Database.BeginTransaction())
            {
                try
                {
                    // The repository is built on the same context, so its permission lookups run
                    // inside the open transaction.
                    AutorizacaoRepository repositoryAutorizacao = new AutorizacaoRepository(context);

                    if (model.ID == 0)
                    {
                        // Without permission on the Novo route, the method throws before anything
                        // is changed.
                        if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/TransferenciaConta/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // A second permission decides the initial state: a user who may also
                        // authorize creates the transfer already Autorizado, and any other user
                        // creates it Aberto, leaving it for Autorizar later.
                        bool autorizacao = repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/TransferenciaConta/Autorizar", "");

                        model.Situacao = (byte)(autorizacao ? (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Autorizado : (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Aberto);

                        // The checks run in this order, and the first failure throws a message
                        // naming the field. Both accounts and both establishments must belong to
                        // the user's company, not just exist.
                        if (model.Valor <= 0)
                            throw new Exception("Valor não pode ser igual ou menor que zero");
                        if (model.EstabelecimentoOrigemID == 0)
                            throw new Exception("Campo Estabelecimento Origem Obrigatório");
                        if (model.EstabelecimentoDestinoID == 0)
                            throw new Exception("Campo Estabelecimento Destino Obrigatório");
                        // Matching ids are rejected because the two Conferencia entries would then
                        // debit and credit the same account.
                        if (model.ContaFinanceiraOrigemID == model.ContaFinanceiraDestinoID)
                            throw new Exception("Conta Financeira Origem e Destino não pode ser iguais");
                        ContaFinanceiraRepository repositoryContaFinanceira = new ContaFinanceiraRepository(context);
                        ContaFinanceira contaFinanceiraOrigem = repositoryContaFinanceira.ObterPorId(model.ContaFinanceiraOrigemID);
                        if (contaFinanceiraOrigem == null || contaFinanceiraOrigem.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Conta Financeira Origem não encontrado");
                        ContaFinanceira contaFinanceiraDestino = repositoryContaFinanceira.ObterPorId(model.ContaFinanceiraDestinoID);
                        if (contaFinanceiraDestino == null || contaFinanceiraDestino.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Conta Financeira Destino não encontrado");

                        Estabelecimento estabelecimentoTransferenciaOrigem = context.Estabelecimento.FirstOrDefault(f => f.ID == model.EstabelecimentoOrigemID && f.EmpresaID == usuario.EmpresaID);
                        if (estabelecimentoTransferenciaOrigem == null)
                            throw new Exception("Estabelecimento Origem não encontrado");

                        Estabelecimento estabelecimentoTransferenciaDestino = context.Estabelecimento.FirstOrDefault(f => f.ID == model.EstabelecimentoDestinoID && f.EmpresaID == usuario.EmpresaID);
                        if (estabelecimentoTransferenciaDestino == null)
                            throw new Exception("Estabelecimento Destino não encontrado");

                        // Data keeps only its date part and takes the time from Hora by formatting
                        // and reparsing with the current culture. For example, a Data on some day
                        // with Hora "14:30" becomes that day at 14:30. A Hora that cannot be
                        // parsed throws, and the transaction is not committed.
                        model.Data = Convert.ToDateTime(model.Data.ToString("yyyy-MM-dd") + " " + model.Hora);
                        // Natureza is fixed to 0 for transfers created here, so the caixa queries
                        // filtering on Sangria or Suprimento return them only if one of those
                        // values is also 0.
                        model.Natureza = 0;
                        model.UsuarioCriarID = usuario.Id;
                        // The establishment and account names are copied onto the transfer so that
                        // it keeps the names in effect when it was created.
                        model.EstabelecimentoOrigemID = estabelecimentoTransferenciaOrigem.ID;
                        model.EstabelecimentoOrigemNome = estabelecimentoTransferenciaOrigem.Nome;
                        model.EstabelecimentoDestinoID = estabelecimentoTransferenciaDestino.ID;
                        model.EstabelecimentoDestinoNome = estabelecimentoTransferenciaDestino.Nome;
                        model.ContaFinanceiraOrigemNome = contaFinanceiraOrigem.Nome;
                        model.ContaFinanceiraDestinoNome = contaFinanceiraDestino.Nome;
                        if (autorizacao)
                            model.UsuarioAutorizadoID = usuario.Id;

                        // The Conferencia rows are built only after Novo, and they use model.ID as
                        // their reference to this transfer.
                        Novo(model, usuario);

                        ConferenciaRepository repositoryConferencia = new ConferenciaRepository(context);
                        // Entries are posted only for an authorized transfer. An Aberto transfer
                        // gets its entries later, from Autorizar.
                        if (autorizacao)
                        {
                            // The origin account gets a ContaPagar entry and the destination a
                            // ContaReceber entry, both for the full Valor and dated at model.Data.
                            // For example, a Valor of 100 produces one 100 payable and one 100
                            // receivable.
                            var conferencia = repositoryConferencia.CarregarDados(model.ContaFinanceiraOrigemID, (byte)Enumerador.Financeiro.ConferenciaTipo.TransferenciaContaContaPagar, model.Valor, model.ID, "Transferência de Conta - Origem. Conta destino: " + model.ContaFinanceiraDestino.Nome, usuario, model.Data);
                            context.Conferencia.Add(conferencia);
                            conferencia = repositoryConferencia.CarregarDados(model.ContaFinanceiraDestinoID, (byte)Enumerador.Financeiro.ConferenciaTipo.TransferenciaContaContaReceber, model.Valor, model.ID, "Transferência de Conta - Destino. Conta origem: " + model.ContaFinanceiraOrigem.Nome, usuario, model.Data);
                            context.Conferencia.Add(conferencia);
                        }

                    }
                    // A single Save writes the transfer and both entries, and Commit then makes
                    // them durable together.
                    context.Save();
                    dbTran.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown as a plain Exception whose message comes from
                    // InnerException.Exception. The uncommitted transaction is rolled back when it
                    // is disposed, so nothing from this call persists.
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    dbTran.Dispose();
                }
            }
        }

        /// <summary>
        /// This moves an Aberto transfer to Autorizado and posts the same pair of Conferencia
        /// entries that Salvar posts for a transfer authorized on creation.
        /// </summary>
        public void Autorizar(long id, Usuario usuario)
        {
            using (System.Data.Entity.DbContextTransaction dbTran = context.Database.BeginTransaction())
            {
                try
                {
                    TransferenciaConta model = ObterPorId(id);

                    // A transfer of another company is reported as not found rather than as
                    // forbidden.
                    if (model == null || model.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Transferência de Conta não encontrado");
                    if (model.Situacao == (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Autorizado)
                        throw new Exception("Transferência de Conta já se encontra autorizada");
                    if (model.Situacao == (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Autorizado)
                        throw new Exception("Transferência de Conta já se encontra autorizada");
                    AutorizacaoRepository repositoryAutorizacao = new AutorizacaoRepository(context);
                    // The permission is checked before any field is changed, so a refused user
                    // leaves the entity untouched.
                    if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/TransferenciaConta/Autorizar", ""))
                        throw new Exception("Você não tem autorização");
                    model.Situacao = (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Autorizado;
                    if (model.ContaFinanceiraOrigemID == model.ContaFinanceiraDestinoID)
                        throw new Exception("Conta Financeira Origem e Destino não pode ser iguais");
                    model.UsuarioAutorizadoID = usuario.Id;
                    ConferenciaRepository repositoryConferencia = new ConferenciaRepository(context);

                    // The entry notes get the transfer's Observacao appended when it is present.
                    // For example, an Observacao of "aluguel" gives "Transferência de Conta -
                    // Origem(aluguel)", with no space before the parenthesis.
                    string origemObservacao = "Transferência de Conta - Origem";
                    string destinoObservacao = "Transferência de Conta - Destino";
                    if (!string.IsNullOrEmpty(model.Observacao))
                    {
                        origemObservacao = origemObservacao + "(" + model.Observacao + ")";
                        destinoObservacao = destinoObservacao + "(" + model.Observacao + ")";
                    }

                    // This is the same debit/credit pairing as Salvar: ContaPagar on the origin
                    // and ContaReceber on the destination, both dated at the transfer's own Data.
                    var conferencia = repositoryConferencia.CarregarDados(model.ContaFinanceiraOrigemID, (byte)Enumerador.Financeiro.ConferenciaTipo.TransferenciaContaContaPagar, model.Valor, model.ID, origemObservacao, usuario, model.Data);
                    context.Conferencia.Add(conferencia);
                    conferencia = repositoryConferencia.CarregarDados(model.ContaFinanceiraDestinoID, (byte)Enumerador.Financeiro.ConferenciaTipo.TransferenciaContaContaReceber, model.Valor, model.ID, destinoObservacao, usuario, model.Data);
                    context.Conferencia.Add(conferencia);
                    // The new Situacao, the authorizer and both entries are saved in one call and
                    // committed together.
                    context.Save();
                    dbTran.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    dbTran.Dispose();
                }
            }
        }
        /// <summary>
        /// Only transfers that are neither Autorizado nor Cancelado can be removed, which means
        /// transfers that have no Conferencia entries posted by this repository.
        /// </summary>
        public void ExcluirTransferenciaConta(long id, Usuario usuario)
        {
            using (System.Data.Entity.DbContextTransaction dbTran = context.Database.BeginTransaction())
            {
                try
                {
                    CaixaRepository repositoryCaixa = new CaixaRepository(context);
                    TransferenciaConta entity = ObterPorId(id);
                    if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Transferência de Conta não encontrado");
                    if (entity.Situacao == (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Autorizado)
                        throw new Exception("Transferência de Conta já se encontra autorizada, por isso não é permitido excluir");
                    if (entity.Situacao == (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Cancelado)
                        throw new Exception("Transferência de Conta já se encontra cancelado, por isso não é permitido excluir");

                    // The CaixaID may be null. When a caixa is found, it is flagged for
                    // recalculation so that its totals stop counting the removed transfer.
                    Caixa caixa = repositoryCaixa.ObterPorId(entity.CaixaID);
                    if (caixa != null)
                        caixa.RecalcularCaixa = true;

                    // The flag on the caixa and the removal are written by the same Save, so
                    // either both persist or neither does.
                    context.TransferenciaConta.Remove(entity);
                    context.Save();
                    dbTran.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    dbTran.Dispose();
                }
            }
        }

        /// <summary>
        /// This cancels only an Autorizado transfer. It keeps the row, records who cancelled it,
        /// when and why, and posts entries that reverse the authorization.
        /// </summary>
        public void Cancelar(long id, string data, string motivo, Usuario usuario)
        {
            using (System.Data.Entity.DbContextTransaction dbTran = context.Database.BeginTransaction())
            {
                try
                {
                    TransferenciaConta model = ObterPorId(id);

                    if (model == null || model.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Transferência de Conta não encontrado");
                    // Aberto or already Cancelado transfers are rejected here, before the
                    // permission check.
                    if (model.Situacao != (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Autorizado)
                        throw new Exception("Transferência de Conta não se encontra autorizada, por isso não é permitido cancelar");

                    AutorizacaoRepository repositoryAutorizacao = new AutorizacaoRepository(context);
                    if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/TransferenciaConta/Cancelar", ""))
                        throw new Exception("Você não tem autorização");

                    model.Situacao = (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Cancelado;
                    // The cancellation date comes from a string parsed with the current culture. A
                    // malformed value throws and rolls back the transaction.
                    model.CanceladoData = Convert.ToDateTime(data);
                    model.CanceladoUsuarioID = usuario.Id;
                    model.CanceladoMotivo = motivo;

                    ConferenciaRepository repositoryConferencia = new ConferenciaRepository(context);
                    // The sides are swapped relative to Autorizar: the origin now gets
                    // ContaReceber and the destination ContaPagar, each for the same Valor. This
                    // offsets the original pair, and the new entries are dated at CanceladoData
                    // rather than at the transfer's Data.
                    var conferencia = repositoryConferencia.CarregarDados(model.ContaFinanceiraOrigemID, (byte)Enumerador.Financeiro.ConferenciaTipo.TransferenciaContaContaReceber, model.Valor, model.ID, "Cancelamento de Transferência de Conta", usuario, (DateTime)model.CanceladoData);
                    context.Conferencia.Add(conferencia);
                    conferencia = repositoryConferencia.CarregarDados(model.ContaFinanceiraDestinoID, (byte)Enumerador.Financeiro.ConferenciaTipo.TransferenciaContaContaPagar, model.Valor, model.ID, "Cancelamento de Transferência de Conta", usuario, (DateTime)model.CanceladoData);
                    context.Conferencia.Add(conferencia);
                    // The audit repository shares this context, so the audit record is written
                    // within the same open transaction as the cancellation.
                    var auditoria = new AuditoriaRepository(context);
                    // The change list is a hand-built string using single quotes. Each field has
                    // an empty 'anterior' and the current value as 'atual', and Valor is formatted
                    // with "N" under the current culture.
                    auditoria.Salvar(auditoria.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Cancelamento, "Transferência entre Conta", "Financeiro/Conta", "Financeiro/TransferenciaConta",
                        model.ID.ToString(), "[{'campo': 'Data', 'anterior': '', 'atual': '" + model.Data.ToShortDateString() + "'},{'campo': 'Estabelecimento Origem', 'anterior': '', 'atual': '" + model.EstabelecimentoOrigem.Nome + "'},{'campo': 'Conta Financeira Origem', 'anterior': '', 'atual': '" + model.ContaFinanceiraOrigem.Nome + "'},{'campo': 'Estabelecimento Destino', 'anterior': '', 'atual': '" + model.EstabelecimentoDestino.Nome + "'},{'campo': 'Conta Financeira Destino', 'anterior': '', 'atual': '" + model.ContaFinanceiraDestino.Nome + "'},{'campo': 'Valor', 'anterior': '', 'atual': '" + model.Valor.ToString("N") + "'}]", usuario), usuario);
                    // The status change, both reversing entries and any pending audit changes are
                    // saved together and committed as one unit.
                    context.Save();
                    dbTran.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    dbTran.Dispose();
                }
            }
        }
    }
}
