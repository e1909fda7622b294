/*
 * Stores and processes bank reconciliations. A parsed bank statement (an Extract) is turned into a
 * review model by ConvertBancaria or AuditoriaBancaria, and ConciliarContas then matches its lines
 * against bills and earlier imports. Salvar persists the result inside a database transaction and
 * calls Finalizar to check each transaction reference and, when the Finalizar flag is set, to pay
 * open bills and flag bills, transfers and payments as reconciled. Estornar reverses a saved
 * reconciliation and its bill payments, while Excluir only sets Status to 1, which
 * ObterTodosPorEmpresa and Pesquisar then filter out. The Verifica helpers answer whether a bill,
 * partial payment, grouped payment or statement line is already tied to a live reconciliation. All
 * methods work on the context given to the constructor, and the repositories they create are built
 * on that same context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Resource;
using Models.Financeiro;
using Models.Seguranca;
using ViewModels.Financeiro;
using Repository.Seguranca;
using Repository.dbo;
using Models.dbo;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Transactions;
using Business.Financeiro;
using Integration.ConciliacaoBancaria.Modelos;

namespace Repository.Financeiro
{
    public class ConciliacaoBancariaRepository : GenericRepository<ConciliacaoBancaria>
    {
        public ConciliacaoBancariaRepository(Models.EntitiesContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Returns an unexecuted query, so callers can keep composing filters before it reaches the
        /// database; Status 0 keeps out the rows that Excluir marks with Status 1.
        /// </summary>
        public IQueryable<ConciliacaoBancaria> ObterTodosPorEmpresa(int empresaId)
        {
            return context.ConciliacaoBancaria.Where(w => w.EmpresaID == empresaId && w.Status == 0);
        }

        public List<ConciliacaoBancariaViewModel> Pesquisar(ConciliacaoBancariaFiltrosViewModel filtros)
        {         
            // tipo picks which date column the period applies to: 1 uses Fim, 2 uses Inclusao, and
            // any other value uses Inicio. Only these fixed column names and the fixed AND
            // fragments below are placed into the SQL text; every user value travels as a
            // SqlParameter.
            string campoData = "CB.Inicio";
            if (filtros.tipo == 1)
                campoData = "CB.Fim";
            else if (filtros.tipo == 2)
                campoData = "CB.Inclusao";

            string condition = "";
            var parametros = new List<SqlParameter>();
            parametros.Add(new SqlParameter("@empresaId", filtros.empresaId));
            parametros.Add(new SqlParameter("@estabelecimentoId", filtros.estabelecimentoId));
            // Dates travel as yyyyMMdd strings so the SQL can append a time of day. The end date
            // gets ' 23:59:59.997', the last value a SQL Server datetime holds before midnight, so
            // records on the final day are still inside the BETWEEN.
            parametros.Add(new SqlParameter("@inicio", filtros.inicio.ToString("yyyyMMdd")));
            parametros.Add(new SqlParameter("@fim", filtros.fim.ToString("yyyyMMdd")));

            // A situacao of 10 switches the situation filter off; any other value, 0 included, is
            // matched exactly.
            if (filtros.situacao != 10)
            {
                condition += " AND CB.Situacao = @situacao";
                parametros.Add(new SqlParameter("@situacao", filtros.situacao));
            }

            // A zero or negative contaFinanceiraId means no account filter, so reconciliations of
            // all accounts are returned.
            if (filtros.contaFinanceiraId > 0)
            {
                condition += " AND CB.ContaFinanceiraID = @contaFinanceiraId";
                parametros.Add(new SqlParameter("@contaFinanceiraId", filtros.contaFinanceiraId));
            }

            // {0} receives the chosen date column and {1} the optional AND clauses built above.
            // The LEFT JOINs keep reconciliations that have no account or bank, but the INNER JOIN
            // on Pessoa drops any row whose UsuarioID has no matching person.
            string query = String.Format(@"SELECT 
	                                    CB.ID,
                                        CB.Inclusao,
                                        CB.Inicio,
                                        CB.Fim,
                                        CB.Tipo,
                                        CB.Situacao,
                                        C.Nome ContaFinanceiraNome,
                                        B.Nome BancoNome,
                                        CB.UsuarioID,
                                        B.ID,
                                        CB.FormaPagamentoID,
										P.Apelido PessoaApelido,
										P.Nome PessoaNome
                                    FROM
	                                    Financeiro.ConciliacaoBancaria CB
	                                    LEFT JOIN Financeiro.ContaFinanceira C ON CB.ContaFinanceiraID = C.ID
										LEFT JOIN Banco B ON CB.BancoID = B.ID
										INNER JOIN Pessoa P ON CB.UsuarioID = P.ID
                                    WHERE 
	                                    CB.EmpresaID = @empresaId
	                                    AND CB.Status = 0
	                                    AND CB.EstabelecimentoID = @estabelecimentoId	                                    
	                                    AND {0} BETWEEN @inicio + ' 00:00:00.000' AND @fim + ' 23:59:59.997'
	                                    {1}", campoData, condition);

            // SqlQuery maps result columns onto ConciliacaoBancariaViewModel properties by name,
            // so aliases such as ContaFinanceiraNome and PessoaApelido must match the view model;
            // ToList runs the query here.
            return context.Database.SqlQuery<ConciliacaoBancariaViewModel>(query, parametros.ToArray()).ToList();

        }

        /// <summary>
        /// Validates, authorizes and persists a reconciliation inside one database transaction. ID
        /// 0 means insert: company and user come from usuario, the situation is derived from the
        /// transaction type, and Novo stores the entity. Any other ID updates the stored row of the
        /// user's company, rebuilding its transactions, references and unmatched lines from the
        /// incoming graph before Finalizar runs and SaveChanges writes. Failures come back in
        /// Message with Success false rather than being thrown.
        /// </summary>
        public GenericSimpleResult Salvar(ConciliacaoBancaria conciliacaoBancaria, Usuario usuario)
        {
            // Every early return below leaves the using block without Commit, so disposing the
            // transaction rolls back anything written to the database inside it.
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                var _result = new GenericSimpleResult();
                try
                {
                    // Field validation runs before the permission check, so an invalid
                    // reconciliation reports its validation message even to a user without
                    // permission.
                    var _valida = Business.Financeiro.ConciliacaoBancariaBusiness.ValidaCampos(conciliacaoBancaria);
                    if (!_valida.Success)
                    {
                        _result.Message = _valida.Message;
                        return _result;
                    }
                    // Permission is checked by route string: inserts need the Novo route of the
                    // user's permission group and edits the Editar route.
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    if (conciliacaoBancaria.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ConciliacaoBancaria/Novo", ""))
                        {
                            _result.Message = "Atenção: Você não tem autorização para esta ação";
                            return _result;
                        }

                        // Ownership comes from the signed-in user, not from the incoming object.
                        // PessoaID.Value throws when the user has no person, and the catch below
                        // turns that into the result message.
                        conciliacaoBancaria.EmpresaID = usuario.EmpresaID;
                        conciliacaoBancaria.UsuarioID = usuario.PessoaID.Value;

                        // Tipo 0 takes the statement-import path and Tipo 1 the audit path; any
                        // other Tipo is stored without recomputing Situacao.
                        if (conciliacaoBancaria.Tipo == 0)
                        {
                            #region Importação de Arquivo OFX
                            // Finalizar runs before the entity is stored so it can pay open bills
                            // and write the new ContaPagamentoID onto each reference; a missing
                            // bill, transfer or payment stops the save here.
                            var finalizarResult = Finalizar(ref conciliacaoBancaria, usuario);
                            if (!finalizarResult.Success)
                            {
                                _result.Message = finalizarResult.Message;
                                return _result;
                            }

                            // A Situacao of 4 is replaced by Estornado and skips the finalize
                            // rules. With Finalizar set, a single transaction without references
                            // makes the whole reconciliation NaoImportado; otherwise, when
                            // transactions exist, it becomes Importado, and an empty transaction
                            // list ends as Finalizado.
                            if (conciliacaoBancaria.Situacao == 4)
                                conciliacaoBancaria.Situacao = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Estornado;
                            else if (conciliacaoBancaria.Finalizar)
                            {
                                if (conciliacaoBancaria.ConciliacaoBancariaTransacao.Any(a => !a.ConciliacaoBancariaTransacaoReferencia.Any()))
                                    conciliacaoBancaria.Situacao = (byte)ConciliacaoBancariaViewModel.TiposSituacao.NaoImportado;
                                else if (conciliacaoBancaria.ConciliacaoBancariaTransacao.Any(a => a.ConciliacaoBancariaTransacaoReferencia.Any()))
                                    conciliacaoBancaria.Situacao = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado;
                                else
                                    conciliacaoBancaria.Situacao = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Finalizado;
                            }

                            /////Verifica se as transações não estão em duplicidade
                            foreach (var item in conciliacaoBancaria.ConciliacaoBancariaTransacao)
                            {
                                // Each incoming line is compared by Identificador alone with lines
                                // of Importado reconciliations, one database query per line. A hit
                                // aborts the save with the identifier in the message unless
                                // PassarTransacaoDuplicada is set.
                                bool situacao = false;
                                situacao = context.ConciliacaoBancariaTransacao.Any(c => c.ConciliacaoBancaria.Situacao == (byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado && c.Identificador == item.Identificador);

                                if (!conciliacaoBancaria.PassarTransacaoDuplicada && situacao)
                                {
                                    _result.Message = "Transação já conciliada, identificador: " + item.Identificador;
                                    return _result;
                                }
                            }

                            #endregion
                        }
                        else if (conciliacaoBancaria.Tipo == 1)
                        {
                            #region Auditoria
                            // An audit line counts as audited only when AuditoriaBancaria found a
                            // matching imported line for it, so one line with a null or zero
                            // AuditoriaConciliacaoBancariaTransacaoID makes the whole
                            // reconciliation NaoAuditado.
                            if (conciliacaoBancaria.ConciliacaoBancariaTransacao.Any(a => a.AuditoriaConciliacaoBancariaTransacaoID == null || a.AuditoriaConciliacaoBancariaTransacaoID == 0))
                                conciliacaoBancaria.Situacao = (byte)ConciliacaoBancariaViewModel.TiposSituacao.NaoAuditado;
                            else
                                conciliacaoBancaria.Situacao = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Auditado;

                            #endregion
                        }

                        Novo(conciliacaoBancaria, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ConciliacaoBancaria/Editar", ""))
                        {
                            _result.Message = "Atenção: Você não tem autorização para esta ação";
                            return _result;
                        }

                        // Loading by both ID and EmpresaID means an ID belonging to another
                        // company is reported as not found rather than edited.
                        var entity = context.ConciliacaoBancaria.FirstOrDefault(x => x.ID == conciliacaoBancaria.ID && x.EmpresaID == usuario.EmpresaID);
                        if (entity == null)
                        {
                            _result.Message = "Conciliação não encontrada.";
                            return _result;
                        }
                        // Only these header fields are copied from the incoming object; EmpresaID
                        // and Tipo keep their stored values.
                        entity.Status = conciliacaoBancaria.Status;
                        entity.ContaFinanceiraID = conciliacaoBancaria.ContaFinanceiraID;
                        entity.FormaPagamentoID = conciliacaoBancaria.FormaPagamentoID;
                        entity.BancoID = conciliacaoBancaria.BancoID;
                        entity.Inicio = conciliacaoBancaria.Inicio;
                        entity.Fim = conciliacaoBancaria.Fim;
                        entity.Situacao = conciliacaoBancaria.Situacao;
                        entity.UsuarioID = conciliacaoBancaria.UsuarioID;
                        entity.Finalizar = conciliacaoBancaria.Finalizar;

                        #region Importação de Arquivo OFX
                        // Stored transactions whose ID no longer appears in the incoming list are
                        // deleted. The loop runs backwards so that, if removal also takes the item
                        // out of the collection, ElementAt(i) still reaches the items not yet
                        // visited.
                        for (int i = entity.ConciliacaoBancariaTransacao.Count - 1; i >= 0; i--)
                        {
                            if (conciliacaoBancaria.ConciliacaoBancariaTransacao.All(x => x.ID != entity.ConciliacaoBancariaTransacao.ElementAt(i).ID))
                            {
                                context.ConciliacaoBancariaTransacao.Remove(entity.ConciliacaoBancariaTransacao.ElementAt(i));
                            }
                        }

                        foreach (var conciliacaoBancariaTransacao in conciliacaoBancaria.ConciliacaoBancariaTransacao)
                        {
                            // ID 0 creates a new line. A nonzero ID that does not belong to this
                            // reconciliation yields null, and that incoming line is skipped
                            // together with its references.
                            var data = conciliacaoBancariaTransacao.ID == 0 ? new ConciliacaoBancariaTransacao() :
                                entity.ConciliacaoBancariaTransacao.FirstOrDefault(x => x.ID == conciliacaoBancariaTransacao.ID);

                            if (data != null)
                            {
                                data.ConciliacaoBancariaID = entity.ID;
                                data.Tipo = conciliacaoBancariaTransacao.Tipo;
                                data.Data = conciliacaoBancariaTransacao.Data;
                                data.Valor = conciliacaoBancariaTransacao.Valor;
                                data.Identificador = conciliacaoBancariaTransacao.Identificador;
                                data.Descricao = conciliacaoBancariaTransacao.Descricao;
                                data.CodigoSeguranca = conciliacaoBancariaTransacao.CodigoSeguranca;
                                // The references are synced like the transactions, so Finalizar
                                // below works on the links the user chose.
                                for (int j = data.ConciliacaoBancariaTransacaoReferencia.Count - 1; j >= 0; j--)
                                {
                                    if (conciliacaoBancariaTransacao.ConciliacaoBancariaTransacaoReferencia.All(x => x.ID != data.ConciliacaoBancariaTransacaoReferencia.ElementAt(j).ID))
                                        context.ConciliacaoBancariaTransacaoReferencia.Remove(data.ConciliacaoBancariaTransacaoReferencia.ElementAt(j));
                                }
                                foreach (var referencia in conciliacaoBancariaTransacao.ConciliacaoBancariaTransacaoReferencia)
                                {
                                    // New references (ID 0) are added to the line only after their
                                    // fields are set; an unknown nonzero ID is skipped, as with
                                    // transactions.
                                    var dataReferencia = referencia.ID == 0 ? new ConciliacaoBancariaTransacaoReferencia() :
                                        data.ConciliacaoBancariaTransacaoReferencia.FirstOrDefault(x => x.ID == referencia.ID);
                                    if (dataReferencia != null)
                                    {
                                        dataReferencia.Valor = referencia.Valor;
                                        dataReferencia.ContaID = referencia.ContaID;
                                        dataReferencia.ContaPagamentoID = referencia.ContaPagamentoID;
                                        dataReferencia.TransferenciaContaID = referencia.TransferenciaContaID;
                                        dataReferencia.PagamentoID = referencia.PagamentoID;
                                        dataReferencia.Tipo = referencia.Tipo;
                                        if (referencia.ID == 0)
                                            data.ConciliacaoBancariaTransacaoReferencia.Add(dataReferencia);
                                    }
                                }
                                // New lines are attached to the parent only after their fields and
                                // references are filled, so the whole new graph hangs off the
                                // tracked entity.
                                if (conciliacaoBancariaTransacao.ID == 0)
                                    entity.ConciliacaoBancariaTransacao.Add(data);
                            }
                        }

                        // Unmatched lines follow the same backward delete and upsert rules as
                        // transactions, but carry no references.
                        for (int i = entity.ConciliacaoBancariaTransacaoNaoConciliada.Count - 1; i >= 0; i--)
                        {
                            if (conciliacaoBancaria.ConciliacaoBancariaTransacaoNaoConciliada.All(x => x.ID != entity.ConciliacaoBancariaTransacaoNaoConciliada.ElementAt(i).ID))
                            {
                                context.ConciliacaoBancariaTransacaoNaoConciliada.Remove(entity.ConciliacaoBancariaTransacaoNaoConciliada.ElementAt(i));
                            }
                        }
                        #endregion

                        #region Auditoria de Arquivo OFX                       
                        foreach (var conciliacaoBancariaTransacao in conciliacaoBancaria.ConciliacaoBancariaTransacaoNaoConciliada)
                        {
                            var data = conciliacaoBancariaTransacao.ID == 0 ? new ConciliacaoBancariaTransacaoNaoConciliada() :
                                entity.ConciliacaoBancariaTransacaoNaoConciliada.FirstOrDefault(x => x.ID == conciliacaoBancariaTransacao.ID);

                            if (data != null)
                            {
                                data.ConciliacaoBancariaID = entity.ID;
                                data.Tipo = conciliacaoBancariaTransacao.Tipo;
                                data.Data = conciliacaoBancariaTransacao.Data;
                                data.Valor = conciliacaoBancariaTransacao.Valor;
                                data.Identificador = conciliacaoBancariaTransacao.Identificador;
                                data.Descricao = conciliacaoBancariaTransacao.Descricao;
                                data.CodigoSeguranca = conciliacaoBancariaTransacao.CodigoSeguranca;
                                if (conciliacaoBancariaTransacao.ID == 0)
                                    entity.ConciliacaoBancariaTransacaoNaoConciliada.Add(data);
                            }
                        }

                        // On edit Finalizar sees the merged entity, so it checks references that
                        // were just added as well as those kept.
                        var _resultFinalizar = Finalizar(ref entity, usuario);

                        if (!_resultFinalizar.Success)
                        {
                            _result.Message = _resultFinalizar.Message;
                            return _result;
                        }

                        // Same situation rules as on insert, now applied to the merged entity
                        // after Finalizar.
                        if (entity.Situacao == 4)
                            entity.Situacao = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Estornado;
                        else if (entity.Finalizar)
                        {
                            if (entity.ConciliacaoBancariaTransacao.Any(a => !a.ConciliacaoBancariaTransacaoReferencia.Any()))
                                entity.Situacao = (byte)ConciliacaoBancariaViewModel.TiposSituacao.NaoImportado;
                            else if (entity.ConciliacaoBancariaTransacao.Any(a => a.ConciliacaoBancariaTransacaoReferencia.Any()))
                                entity.Situacao = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado;
                            else
                                entity.Situacao = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Finalizado;
                        }

                        // This is the only SaveChanges call in Salvar; the insert path hands its
                        // entity to Novo instead.
                        context.SaveChanges(usuario);
                        #endregion
                    }
                    dbContextTransaction.Commit();
                    _result.Success = true;
                }
                catch (Exception ex)
                {
                    // Any exception, including one from PessoaID.Value or from the nested
                    // repositories, becomes the Message; Success stays false and nothing is
                    // committed.
                    _result.Message = Infra.Resource.InnerException.Exception(ex, true);
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
                return _result;
            }
        }

        /// <summary>
        /// Walks each reference of each transaction and checks that what it points to exists in the
        /// user's company, returning the first failure as Message. With
        /// conciliacaoBancaria.Finalizar false nothing else happens; with it true, bills, transfers
        /// and payments are flagged and open bills are paid. A reference is handled by its first
        /// nonzero link in the order ContaID, TransferenciaContaID, PagamentoID, ContaPagamentoID,
        /// so a reference holding both ContaID and ContaPagamentoID is treated as a bill. Finalizar
        /// itself calls no SaveChanges.
        /// </summary>
        public GenericSimpleResult Finalizar(ref ConciliacaoBancaria conciliacaoBancaria, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            try
            {
                // Built on this context, and with it the database transaction Salvar has open.
                var _repocontaRepository = new ContaRepository(context);
                foreach (var conciliacaoBancariaTransacao in conciliacaoBancaria.ConciliacaoBancariaTransacao)
                {
                    foreach (var referencia in conciliacaoBancariaTransacao.ConciliacaoBancariaTransacaoReferencia)
                    {
                        if ((referencia.ContaID.HasValue && referencia.ContaID.Value != 0))
                        {
                            var conta = context.Conta.FirstOrDefault(f => f.ID == referencia.ContaID.Value && f.EmpresaID == usuario.EmpresaID);
                            if (conta == null)
                            {
                                result.Message = "Conta não encontrada.";
                                return result;
                            }
                            if (conciliacaoBancaria.Finalizar)
                            {
                                // A bill is paid automatically only while it is pending approval
                                // or underpaid and Saldo() is still positive. Example: if Saldo()
                                // returns 300, one payment item of 300 is created, dated on the
                                // statement line and booked to the reconciliation's
                                // ContaFinanceiraID.
                                if ((conta.Situacao == (byte)Conta.Situacoes.PendenteAprovacao || conta.Situacao == (byte)Conta.Situacoes.PagoaMenor) && referencia.ContaID > 0 && conta.Saldo() > 0)
                                {
                                    #region Fazendo Pagamento Automatico
                                    ContaBusiness.ConverteModelEmViewModel(conta);

                                    var _ViewModel = new ContaPagamentoViewModel();
                                    _ViewModel.ID = referencia.ContaID.Value;
                                    _ViewModel.Pagamento = conciliacaoBancariaTransacao.Data;

                                    var _ViewModelItems = new ContaPagamentoItemsViewModel();
                                    _ViewModelItems.Pagamento = conciliacaoBancariaTransacao.Data;
                                    _ViewModelItems.ContaFinanceiraID = conciliacaoBancaria.ContaFinanceiraID;

                                    // Payment method precedence: the bill's forecast method, then
                                    // the reconciliation's FormaPagamentoID, then the method of
                                    // the bill's first payment with Situacao 0; if none is set it
                                    // stays 0.
                                    if (conta.PrevisaoFormaPagamentoID != null && conta.PrevisaoFormaPagamentoID > 0)
                                        _ViewModelItems.FormaPagamentoID = conta.PrevisaoFormaPagamentoID.Value;
                                    else
                                        _ViewModelItems.FormaPagamentoID = conciliacaoBancaria.FormaPagamentoID ?? 0;

                                    var _contaPagamento = conta.ContaPagamento?.FirstOrDefault(c => c.Situacao == 0);
                                    if (_ViewModelItems.FormaPagamentoID == 0 && _contaPagamento != null && _contaPagamento.FormaPagamentoID > 0)
                                        _ViewModelItems.FormaPagamentoID = conta.ContaPagamento?.FirstOrDefault(c => c.Situacao == 0).FormaPagamentoID ?? 0;

                                    _ViewModelItems.Valor = conta.Saldo();
                                    _ViewModel.Items.Add(_ViewModelItems);
                                    // The id returned by PagarSemTransacao is written back onto
                                    // the reference, which is how Estornar later finds and
                                    // reverses this payment.
                                    var _contaPagamentoID = _repocontaRepository.PagarSemTransacao(_ViewModel, usuario);

                                    referencia.ContaPagamentoID = _contaPagamentoID;

                                    #endregion
                                }
                                // The bill is flagged Finalizado whenever Finalizar is set,
                                // whether or not a payment was just made for it.
                                conta.ConciliacaoBancaria = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Finalizado;
                            }
                        }
                        // Referencia Transferencia
                        else if (referencia.TransferenciaContaID.HasValue && referencia.TransferenciaContaID.Value != 0)
                        {
                            // The transfer is read with tracking, so the Finalizado flag set
                            // on it below is saved by SaveChanges.
                            var _transferencia = context.TransferenciaConta.FirstOrDefault(f => f.ID == referencia.TransferenciaContaID.Value && f.EmpresaID == usuario.EmpresaID);
                            if (_transferencia == null)
                            {
                                result.Message = "Transferência não encontrada.";
                                return result;
                            }
                            if (conciliacaoBancaria.Finalizar)
                            {
                                referencia.TransferenciaContaID = _transferencia.ID;
                                _transferencia.ConciliacaoBancaria = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Finalizado;
                            }
                        }
                        // Referencia Pagamento
                        else if (referencia.PagamentoID.HasValue && referencia.PagamentoID.Value != 0)
                        {
                            // Read without tracking, since only its ID, date and total are used;
                            // the bills under it are reached through the tracked ContaPagamento
                            // query below.
                            var _pagamento = context.Pagamento.AsNoTracking().FirstOrDefault(f => f.ID == referencia.PagamentoID.Value && f.EmpresaID == usuario.EmpresaID);
                            if (_pagamento == null)
                            {
                                result.Message = "Pagamento não encontrado.";
                                return result;
                            }
                            if (conciliacaoBancaria.Finalizar)
                            {
                                // A grouped payment already referenced by a saved reconciliation
                                // whose Situacao is neither 0 nor Estornado blocks the whole
                                // finalize, and the message shows its authorization date and
                                // total.
                                if (VerificaSePagamentoJaFoiConciliada(_pagamento.ID, usuario.EmpresaID))
                                {
                                    result.Message = "Pagamento agrupado já se encontra conciliado. Data: "+ _pagamento.DataAutorizacao.Value.ToShortDateString() + " Valor Pago: "+ _pagamento.Total.ToString("N");
                                    return result;
                                }
                                // Each bill settled by this grouped payment is flagged Finalizado
                                // when its Situacao is Pago and Importado otherwise.
                                foreach (var _contaPagamento in context.ContaPagamento.Where(w => w.PagamentoID == _pagamento.ID))
                                {
                                    if (_contaPagamento.Conta.Situacao == (byte)Models.Financeiro.Conta.Situacoes.Pago)
                                        _contaPagamento.Conta.ConciliacaoBancaria = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Finalizado;
                                    else
                                        _contaPagamento.Conta.ConciliacaoBancaria = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado;
                                }
                            }
                        }
                        // Referencia Conta Pagamento
                        else if (referencia.ContaPagamentoID.HasValue && referencia.ContaPagamentoID.Value != 0)
                        {
                            // The parent Conta is reached through a tracked query, so the flag
                            // written to it here is saved by SaveChanges.
                            var _contaPagamento = context.ContaPagamento.FirstOrDefault(f => f.ID == referencia.ContaPagamentoID.Value && f.Conta.EmpresaID == usuario.EmpresaID);
                            if (_contaPagamento == null)
                            {
                                result.Message = "Pagamento parcial não encontrado.";
                                return result;
                            }
                            if (conciliacaoBancaria.Finalizar)
                            {
                                // Same already-reconciled guard as for grouped payments, keyed on
                                // the partial payment; the message lists the bill's issue date,
                                // due date, total and the amount paid.
                                if (VerificaSeAContaPagamentoJaFoiConciliada(_contaPagamento.ID, usuario.EmpresaID))
                                {
                                    result.Message = "Pagamento parcial já se encontra conciliado. Emissão: " + _contaPagamento.Conta.EmissaoFormatado + " Vencimento: "+ _contaPagamento.Conta.VencimentoFormatado + " Total: "+ _contaPagamento.Conta.Total.ToString("N") + " Valor Pago: "+ _contaPagamento.Total.ToString("N");
                                    return result;
                                }
                                if (_contaPagamento.Conta.Situacao == (byte)Models.Financeiro.Conta.Situacoes.Pago)
                                    _contaPagamento.Conta.ConciliacaoBancaria = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Finalizado;
                                else
                                    _contaPagamento.Conta.ConciliacaoBancaria = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado;
                            }
                        }
                    }
                }
                // Success is set only after every reference passed, so an empty transaction list
                // succeeds at once.
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Exceptions become a message instead of propagating, so Salvar sees a failed
                // result and returns before committing.
                result.Message = InnerException.Exception(ex, false);
            }
            return result;
        }

        /// <summary>
        /// Reverses a saved reconciliation of the user's company in its own database transaction.
        /// It refuses one already Estornado, sets Estornado, and reverses the bill payment of each
        /// reference that has a ContaID and a nonzero ContaPagamentoID, dated now; other references
        /// are left as they are. The first failed reversal returns without Commit, so nothing is
        /// committed.
        /// </summary>
        public GenericSimpleResult Estornar(int id, Usuario usuario)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                var _result = new GenericSimpleResult();
                try
                {
                    var entity = context.ConciliacaoBancaria.FirstOrDefault(x => x.ID == id && x.EmpresaID == usuario.EmpresaID);
                    if (entity == null)
                    {
                        _result.Message = "Conciliação não encontrada.";
                        return _result;
                    }
                    if (entity.Situacao == (byte)ConciliacaoBancariaViewModel.TiposSituacao.Estornado)
                    {
                        _result.Message = "Conciliação já estornada";
                        return _result;
                    }

                    // Setting Estornado makes the Verifica checks skip this reconciliation's
                    // references once saved, so its bills and payments can be reconciled again.
                    entity.Situacao = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Estornado;

                    var _repocontaRepository = new ContaRepository(context);

                    foreach (var _conciliacaoBancariaTransacao in entity.ConciliacaoBancariaTransacao)
                    {
                        foreach (var _referencia in _conciliacaoBancariaTransacao.ConciliacaoBancariaTransacaoReferencia)
                        {
                            if (_referencia.ContaID != null)
                            {
                                if (_referencia.ContaPagamentoID != null && _referencia.ContaPagamentoID.Value != 0)
                                {
                                    string observacao = "Conta estornada pela conciliação bancaria";
                                    // The same note text and the current time are passed to each
                                    // reversal.
                                    var _estornoResult = _repocontaRepository.EstornarPagamentoSemTransacao(_referencia.ContaPagamentoID.Value, usuario, observacao, DateTime.Now);
                                    if (!_estornoResult.Success)
                                    {
                                        _result.Message = _estornoResult.Message;
                                        return _result;
                                    }
                                }
                            }
                        }
                    }
                    // Save runs only after every reversal succeeded, and Commit only after Save.
                    context.Save();
                    dbContextTransaction.Commit();
                    _result.Success = true;
                }
                catch (Exception ex)
                {
                    _result.Message = Infra.Resource.InnerException.Exception(ex, false);
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
                return _result;
            }
        }

        /// <summary>
        /// Soft delete: Status 1 hides the reconciliation from ObterTodosPorEmpresa and Pesquisar,
        /// and an Exclusao audit record is written whose text carries Inicio under the label Nome.
        /// No database transaction is opened, and transactions and references are left untouched.
        /// Errors are rethrown as a plain Exception carrying only the extracted message.
        /// </summary>
        public override void Excluir(ConciliacaoBancaria conciliacaoBancaria, Usuario usuario)
        {
            try
            {
                conciliacaoBancaria.Status = 1;

                var url = "/Financeiro/ConciliacaoBancaria";
                var auditoriaRepository = new AuditoriaRepository(context);
                var auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Conciliação Bancaria", url, url,
                    conciliacaoBancaria.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + conciliacaoBancaria.Inicio.ToString() + "'}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);
                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// True when a reference in the company points at the bill and its reconciliation has a
        /// Situacao other than 0 and Estornado, so reversed reconciliations release their bills.
        /// The query reads saved rows only, not references still pending in the context.
        /// </summary>
        public bool VerificaSeAContaJaFoiConciliada(long contaId, int empresaId)
        {
            return context.ConciliacaoBancariaTransacaoReferencia.Any(a => a.ConciliacaoBancariaTransacao.ConciliacaoBancaria.EmpresaID == empresaId
                && a.ConciliacaoBancariaTransacao.ConciliacaoBancaria.Situacao != 0
                && a.ConciliacaoBancariaTransacao.ConciliacaoBancaria.Situacao != (byte)ConciliacaoBancariaViewModel.TiposSituacao.Estornado
                && a.ContaID != null && a.ContaID.Value == contaId);
        }

        /// <summary>
        /// Strict match: same Identificador, Valor and exact Data on an Importado reconciliation,
        /// with a reference to contaId. With a non-empty dados list the search runs in memory over
        /// rows the caller already filtered by company, which is why that branch has no EmpresaID
        /// test; a null or empty list falls back to a database query.
        /// </summary>
        public ConciliacaoBancariaTransacao VerificaSeTransacaoJaFoiConciliada(string identificador, DateTime data, decimal valor, Usuario usuario, long contaId, List<ConciliacaoBancariaTransacao> dados = null)
        {
            if (dados == null || !dados.Any())
            {
                return context.ConciliacaoBancariaTransacao.FirstOrDefault(a => a.ConciliacaoBancaria.EmpresaID == usuario.EmpresaID
                            && (a.ConciliacaoBancaria.Situacao == (byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado && a.Identificador != null && a.Identificador == identificador && a.Valor == valor && a.Data == data)
                            && a.ConciliacaoBancariaTransacaoReferencia.Any(x => x.ContaID == contaId));
            }
            else
            {
                return dados.FirstOrDefault(a => (a.ConciliacaoBancaria.Situacao == (byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado && a.Identificador != null && a.Identificador == identificador && a.Valor == valor && a.Data == data)
                            && a.ConciliacaoBancariaTransacaoReferencia.Any(x => x.ContaID == contaId));
            }
        }

        /// <summary>
        /// Looser match used when the identifier finds nothing: only date, value and the contaId
        /// reference must agree, so two statement lines with the same amount on the same day can
        /// match the same saved line.
        /// </summary>
        public ConciliacaoBancariaTransacao VerificaSeTransacaoJaFoiConciliada(DateTime data, decimal valor, Usuario usuario, long contaId, List<ConciliacaoBancariaTransacao> dados = null)
        {
            if (dados == null || !dados.Any())
            {
                return context.ConciliacaoBancariaTransacao.FirstOrDefault(a => a.ConciliacaoBancaria.EmpresaID == usuario.EmpresaID
                             && a.ConciliacaoBancaria.Situacao == (byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado && a.Valor == valor && a.Data == data
                             && a.ConciliacaoBancariaTransacaoReferencia.Any(x => x.ContaID == contaId));
            }
            else
            {
                return dados.FirstOrDefault(a => a.ConciliacaoBancaria.Situacao == (byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado && a.Valor == valor && a.Data == data
                             && a.ConciliacaoBancariaTransacaoReferencia.Any(x => x.ContaID == contaId));
            }
        }

        /// <summary>
        /// Same rule as the bill check, keyed on the partial payment; Finalizar uses it to keep a
        /// ContaPagamento from being reconciled twice.
        /// </summary>
        public  bool VerificaSeAContaPagamentoJaFoiConciliada(long contaPagamentoId, int empresaId)
        {
            return context.ConciliacaoBancariaTransacaoReferencia.Any(a => a.ConciliacaoBancariaTransacao.ConciliacaoBancaria.EmpresaID == empresaId
                && a.ConciliacaoBancariaTransacao.ConciliacaoBancaria.Situacao != 0
                && a.ConciliacaoBancariaTransacao.ConciliacaoBancaria.Situacao != (byte)ConciliacaoBancariaViewModel.TiposSituacao.Estornado
                && a.ContaPagamentoID != null && a.ContaPagamentoID.Value == contaPagamentoId);
        }

        /// <summary>
        /// Same rule again, keyed on a grouped payment.
        /// </summary>
        public bool VerificaSePagamentoJaFoiConciliada(long pagamentoId, int empresaId)
        {
            return context.ConciliacaoBancariaTransacaoReferencia.Any(a => a.ConciliacaoBancariaTransacao.ConciliacaoBancaria.EmpresaID == empresaId
                && a.ConciliacaoBancariaTransacao.ConciliacaoBancaria.Situacao != 0
                && a.ConciliacaoBancariaTransacao.ConciliacaoBancaria.Situacao != (byte)ConciliacaoBancariaViewModel.TiposSituacao.Estornado
                && a.PagamentoID != null && a.PagamentoID.Value == pagamentoId);
        }

        /// <summary>
        /// Turns a parsed statement into a view model for review without saving anything. Each line
        /// keeps its date, identifier, description and checksum, and its value becomes positive, so
        /// the sign survives only in Tipo, which is rewritten for some bank codes so
        /// ConciliarContas can tell payables from receivables.
        /// </summary>
        public ConciliacaoBancariaViewModel ConvertBancaria(Extract extraxt, Usuario usuario)
        {
            extraxt.Transactions.Any();

            var retornoViewModel = new ConciliacaoBancariaViewModel();
            var repBanco = new BancoRepository(context);

            // The bank is resolved from the statement's bank code as a string; an unknown code
            // aborts the whole conversion with an exception naming the code.
            var banco = repBanco.ObterPorCodigo(extraxt.BankAccount.Bank.Code.ToString());

            #region Variaveis de Banco
            if (banco == null)
                throw new Exception("Banco não encontrado, código banco: " + extraxt.BankAccount.Bank.Code.ToString());
            #endregion

            retornoViewModel.EstabelecimentoNome = usuario.Estabelecimento.Nome;
            retornoViewModel.BancoID = banco.ID;
            retornoViewModel.BancoNome = banco.Nome;
            retornoViewModel.Inicio = extraxt.InitialDate;
            retornoViewModel.Fim = extraxt.FinalDate;

            foreach (var extractTransaction in extraxt.Transactions)
            {
                var transaction = new ConcilicaoBancariaTransacaoViewModel();

                #region Converte Tipos 

                // For codes 33 and 1, OTHER lines are renamed by sign: -80 becomes DEBIT and 80
                // becomes CREDIT, while 0 stays OTHER. Code 077 renames only negative PAYMENT
                // lines to DEBIT. The new type is written back onto the extract's own transaction
                // as well.
                if (banco.Codigo == "33")
                {
                    if (extractTransaction.Type == "OTHER" && (decimal)extractTransaction.TransactionValue < 0)
                        extractTransaction.Type = "DEBIT";
                    else if (extractTransaction.Type == "OTHER" && (decimal)extractTransaction.TransactionValue > 0)
                        extractTransaction.Type = "CREDIT";
                }

                if (banco.Codigo == "1")
                {
                    if (extractTransaction.Type == "OTHER" && (decimal)extractTransaction.TransactionValue < 0)
                        extractTransaction.Type = "DEBIT";
                    else if (extractTransaction.Type == "OTHER" && (decimal)extractTransaction.TransactionValue > 0)
                        extractTransaction.Type = "CREDIT";
                }
                else if (banco.Codigo == "077")
                {
                    if (extractTransaction.Type == "PAYMENT" && (decimal)extractTransaction.TransactionValue < 0)
                        extractTransaction.Type = "DEBIT";
                }
                #endregion

                transaction.Tipo = extractTransaction.Type;
                // Data is a display string in the current culture's short date format;
                // DataImportada keeps the DateTime used for matching.
                transaction.Data = extractTransaction.Date.ToShortDateString();
                transaction.DataImportada = extractTransaction.Date;
                // Absolute value: -120.50 and 120.50 both give 120.50.
                transaction.Valor = (decimal)extractTransaction.TransactionValue < 0 ? (decimal)extractTransaction.TransactionValue * -1 : (decimal)extractTransaction.TransactionValue;
                transaction.Identificador = extractTransaction.Id;
                transaction.Descricao = extractTransaction.Description;
                transaction.CodigoSeguranca = extractTransaction.Checksum.ToString();

                retornoViewModel.ConciliacaoBancariaTransacao.Add(transaction);
            }

            return retornoViewModel;
        }

        /// <summary>
        /// Builds the same review model as ConvertBancaria but for auditing: only code 33 gets the
        /// OTHER renaming, and each line is looked up among saved Importado lines of the company. A
        /// match stores its ID in AuditoriaConciliacaoBancariaTransacaoID, which Salvar later uses
        /// to choose Auditado or NaoAuditado. One query runs per statement line.
        /// </summary>
        public ConciliacaoBancariaViewModel AuditoriaBancaria(Extract extraxt, Usuario usuario)
        {
            extraxt.Transactions.Any();

            var retornoViewModel = new ConciliacaoBancariaViewModel();
            var repBanco = new BancoRepository(context);

            // The bank is looked up by its code as a string, as in ConvertBancaria.
            var banco = repBanco.ObterPorCodigo(extraxt.BankAccount.Bank.Code.ToString());

            if (banco == null)
                throw new Exception("Banco não encontrado, código banco: " + extraxt.BankAccount.Bank.Code.ToString());

            retornoViewModel.EstabelecimentoNome = usuario.Estabelecimento.Nome;
            retornoViewModel.BancoID = banco.ID;
            retornoViewModel.BancoNome = banco.Nome;
            retornoViewModel.Inicio = extraxt.InitialDate;
            retornoViewModel.Fim = extraxt.FinalDate;

            foreach (var extractTransaction in extraxt.Transactions)
            {
                var transaction = new ConcilicaoBancariaTransacaoViewModel();

                #region Converte Tipos 

                if (banco.Codigo == "33")
                {
                    if (extractTransaction.Type == "OTHER" && (decimal)extractTransaction.TransactionValue < 0)
                        extractTransaction.Type = "DEBIT";
                    else if (extractTransaction.Type == "OTHER" && (decimal)extractTransaction.TransactionValue > 0)
                        extractTransaction.Type = "CREDIT";
                }
                #endregion

                transaction.Tipo = extractTransaction.Type;
                transaction.Data = extractTransaction.Date.ToShortDateString();
                transaction.DataImportada = extractTransaction.Date;
                transaction.Valor = (decimal)extractTransaction.TransactionValue < 0 ? (decimal)extractTransaction.TransactionValue * -1 : (decimal)extractTransaction.TransactionValue;
                transaction.Identificador = extractTransaction.Id;
                transaction.Descricao = extractTransaction.Description;
                transaction.CodigoSeguranca = extractTransaction.Checksum.ToString();

                // Any Importado transaction with the same identifier, date and value matches,
                // whatever bill its references point to.
                var _identificador = extractTransaction.Id;
                // The stored Data must equal DataImportada exactly, time part included, and Valor
                // is compared with the already positive amount.
                var _dataImportada = transaction.DataImportada;
                var _valor = transaction.Valor;
                var conciliacaoBancariaTransacao = context.ConciliacaoBancariaTransacao.FirstOrDefault(a => a.ConciliacaoBancaria.EmpresaID == usuario.EmpresaID
                            && a.ConciliacaoBancaria.Situacao == (byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado && a.Identificador != null && a.Identificador == _identificador && a.Valor == _valor && a.Data == _dataImportada);

                if (conciliacaoBancariaTransacao != null && conciliacaoBancariaTransacao.ID > 0)
                    transaction.AuditoriaConciliacaoBancariaTransacaoID = conciliacaoBancariaTransacao.ID;

                retornoViewModel.ConciliacaoBancariaTransacao.Add(transaction);
            }

            return retornoViewModel;
        }

        /// <summary>
        /// Proposes a bill for each statement line and labels how far each line is already
        /// reconciled, changing the view model passed by ref and returning that same instance.
        /// Saved Importado lines of the company in the statement's date range are loaded once into
        /// dados so the per-line lookups run in memory. JaConciliadoNome ends as Conciliado, Sim or
        /// Não.
        /// </summary>
        public ConciliacaoBancariaViewModel ConciliarContas(ref ConciliacaoBancariaViewModel concilicaoBancaria, IList<Conta> contas, bool somenteContaPaga, Usuario usuario)
        {
            // Distinct calendar dates of the lines. A single date is matched exactly; several load
            // everything between the first and last date, including days without lines. Example:
            // lines on the 3rd, 5th and 9th load saved lines from the 3rd through the 9th.
            var datasDasTransacoes = concilicaoBancaria.ConciliacaoBancariaTransacao.GroupBy(g => g.DataImportada.Date)?.Select(s => s.Key)?.ToList();
            List<ConciliacaoBancariaTransacao> dados = new List<ConciliacaoBancariaTransacao>();
            if (datasDasTransacoes.Count() == 1)
            {
                DateTime data = datasDasTransacoes[0];
                dados = context.ConciliacaoBancariaTransacao.Where(a => (a.ConciliacaoBancaria.EmpresaID == usuario.EmpresaID
                    && a.ConciliacaoBancaria.Situacao == (byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado && a.Data == data)).ToList();
            }
            else
            {
                datasDasTransacoes = datasDasTransacoes.OrderBy(o => o).ToList();
                DateTime primeiraData = datasDasTransacoes.FirstOrDefault();
                DateTime ultimaData = datasDasTransacoes.LastOrDefault();
                dados = context.ConciliacaoBancariaTransacao.Where(a => (a.ConciliacaoBancaria.EmpresaID == usuario.EmpresaID
                    && a.ConciliacaoBancaria.Situacao == (byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado && a.Data >= primeiraData
                    && a.Data <= ultimaData)).ToList();
            }

            foreach (var item in concilicaoBancaria.ConciliacaoBancariaTransacao)
            {

                // Lines that already carry a bill are skipped, label included.
                if (item.ContaID != null && item.ContaID.Value != 0)
                    continue;

                Byte tipoConta;

                // Only DEBIT is treated as payable; XFER, DEP, CREDIT and any type left unrenamed,
                // such as OTHER or PAYMENT, look for receivables.
                switch (item.Tipo)
                {
                    case "XFER":
                        tipoConta = (byte)Enumerador.Financeiro.ContaTipo.ContaReceber;
                        break;
                    case "DEP":
                        tipoConta = (byte)Enumerador.Financeiro.ContaTipo.ContaReceber;
                        break;
                    case "CREDIT":
                        tipoConta = (byte)Enumerador.Financeiro.ContaTipo.ContaReceber;
                        break;
                    case "DEBIT":
                        tipoConta = (byte)Enumerador.Financeiro.ContaTipo.ContaPagar;
                        break;

                    default:
                        tipoConta = (byte)Enumerador.Financeiro.ContaTipo.ContaReceber;
                        break;
                }
                var contaId = 0L;

                Conta conta;
                // With somenteContaPaga a bill matches through a paid payment on the line's date:
                // first one whose payment Total equals the line value, then one whose bill Total
                // equals it with a paid payment that day. Otherwise it matches on due date, Total
                // and type. Example: a DEBIT line of 250 picks the first payable bill due that day
                // with Total 250. The first hit in contas order wins.
                if (somenteContaPaga)
                {
                    conta = contas.FirstOrDefault(x => x.Tipo == tipoConta && x.ContaPagamento.Count(c => c.Total == item.Valor && c.Situacao == (byte)Models.Financeiro.Conta.Situacoes.Pago && c.Data.ToShortDateString() == item.DataImportada.Date.ToShortDateString()) > 0);
                    if (conta == null)
                    {
                        conta = contas.FirstOrDefault(x => x.Tipo == tipoConta && x.Total == item.Valor && x.ContaPagamento.Count(c => c.Situacao == (byte)Models.Financeiro.Conta.Situacoes.Pago && c.Data.ToShortDateString() == item.DataImportada.Date.ToShortDateString()) > 0);
                    }
                }
                else
                {
                    conta = contas.FirstOrDefault(x => x.Vencimento.Date == item.DataImportada.Date && x.Total == item.Valor && x.Tipo == tipoConta);
                }
                item.JaConciliadoNome = "Não";
                /// Contas //////////
                if (conta != null)
                {
                    contaId = conta.ID;
                    // A free bill gets a reference carrying the full line value and the label
                    // Conciliado; a bill already held by a live reconciliation gets no new
                    // reference but is labelled Conciliado as well.
                    if (!VerificaSeAContaJaFoiConciliada(conta.ID, usuario.EmpresaID))
                    {
                        item.ContaID = conta.ID;
                        var _referenciaViewModel = new ConciliacaoBancariaTransacaoReferenciaViewModel();
                        _referenciaViewModel.ContaID = conta.ID;
                        _referenciaViewModel.Valor = item.Valor;
                        item.ConciliacaoBancariaTransacaoReferencia.Add(_referenciaViewModel);
                        item.JaConciliadoNome = "Conciliado";
                        item.ContaID = conta.ID;
                    }
                    else
                        item.JaConciliadoNome = "Conciliado";
                }
                /// Auditoria ////////
                var conciliacaoBancariaTransacao = VerificaSeTransacaoJaFoiConciliada(item.Identificador, item.DataImportada.Date, item.Valor, usuario, contaId, dados);
                // The strict lookup by identifier runs first and the date-and-value lookup only
                // when it finds nothing. contaId stays 0 when no bill matched, so then only saved
                // lines with a reference whose ContaID is 0 qualify.
                if (conciliacaoBancariaTransacao == null)
                {
                    conciliacaoBancariaTransacao = VerificaSeTransacaoJaFoiConciliada(item.DataImportada.Date, item.Valor, usuario, contaId, dados);
                }
                if (conciliacaoBancariaTransacao != null)
                {
                    // A saved line with an active reference (Status 0) overrides the shown value:
                    // the single reference's Valor, or the saved line's total when it has several.
                    // Example: a 300 line split into references of 100 and 200 shows 300, while
                    // one with a single reference of 280 shows 280.
                    if (conciliacaoBancariaTransacao.ConciliacaoBancariaTransacaoReferencia.Any(a => a.Status == 0))
                    {
                        if (conciliacaoBancariaTransacao.ConciliacaoBancariaTransacaoReferencia.Count == 1)
                            item.Valor = conciliacaoBancariaTransacao.ConciliacaoBancariaTransacaoReferencia.ToList()[0].Valor;
                        else
                            item.Valor = conciliacaoBancariaTransacao.Valor;

                        item.JaConciliadoNome = "Conciliado";
                    }
                }
                // Sim marks a saved match without active references; Não means nothing matched.
                if (item.JaConciliadoNome != "Conciliado")
                {
                    if (conciliacaoBancariaTransacao != null && conciliacaoBancariaTransacao.ID > 0)
                        item.JaConciliadoNome = "Sim";
                    else
                        item.JaConciliadoNome = "Não";
                }
            }


            return concilicaoBancaria;
        }
    }
}
