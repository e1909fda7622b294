/*
 * Reads payment installments (ContaPagamento) of financial accounts, each query scoped to a
 * company and usually to one establishment through the linked Conta. Most methods widen the given
 * dates to whole calendar days, filter by a date range and a numeric Situacao code, and
 * materialize the rows with ToList. Two SQL variants project a few columns into view models
 * through raw queries with positional parameters @p0 to @p3. The caixa and sync queries return
 * deferred IEnumerable results, so they run only when enumerated and need the shared context still
 * alive.
 */
using Models;
using Models.Financeiro;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Financeiro;

namespace Repository.Financeiro
{
    /// <summary>
    /// Every query runs through the context passed to the base GenericRepository, so loaded
    /// entities share that context's change tracking unless AsNoTracking is used.
    /// </summary>
    public class ContaPagamentoRepository : GenericRepository<ContaPagamento>
    {
        public ContaPagamentoRepository(EntitiesContext context) : base(context)
        {
        }

        public IList<ContaPagamento> GetPagamentosPorPeriodoPagos(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            // Drops the time of day so the range covers whole days: a start at 14:30 becomes
            // 00:00:00.000 of that day and an end at 09:00 becomes 23:59:59.997 of its day, making
            // both ends inclusive.
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // Keeps only installments with Situacao 1 whose account belongs to the given company
            // and establishment; CompareTo is translated to SQL comparisons on Data.
            return context.ContaPagamento.Where(x => x.Conta.EmpresaID == empresaID && x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0 && x.Situacao == 1 && x.Conta.EstabelecimentoID == estabelecimentoID).ToList();
        }

        public IList<PagamentosPorPeriodoPagosViewModel> GetPagamentosPorPeriodoPagosSQL(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            // The dates travel as month/day/year strings with a fixed time of day, so the time
            // part of inicio and fim is ignored just as in the LINQ variants.
            var dataInicio = inicio.ToString("MM/dd/yyyy 00:00:00.000");
            var datafim = fim.ToString("MM/dd/yyyy 23:59:59.997");
            // BETWEEN is inclusive on both ends; the Pago situation is written into the SQL text
            // as its byte value, while the company, establishment and dates go in as parameters.
            string query = $@"SELECT
	                                        C.Tipo,
	                                        CP.Total
                                        FROM
	                                        Financeiro.ContaPagamento CP
	                                        INNER JOIN Financeiro.Conta C ON CP.ContaID = C.ID
                                        WHERE
	                                        C.EmpresaID = @p0
	                                        AND C.EstabelecimentoID = @p1
	                                        AND CP.Data BETWEEN @p2 AND @p3
                                            AND CP.Situacao = {(byte)Enumerador.Financeiro.ContaPagamentoSituacao.Pago}";
            // Arguments bind by position to @p0 through @p3, so their order must match the query;
            // SqlQuery maps the Tipo and Total columns onto the view model by name.
            return context.Database.SqlQuery<PagamentosPorPeriodoPagosViewModel>(query, empresaID, estabelecimentoID, dataInicio, datafim).ToList();
        }

        /// <summary>
        /// Same paid-in-period filter as above, but across a list of establishments and only for
        /// accounts with Tipo 1.
        /// </summary>
        public IList<ContaPagamento> GetPagamentosPorPeriodoPagosContasPagar(DateTime inicio, DateTime fim, int empresaID, List<long> estabelecimentoIDs)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // Contains becomes an SQL IN over estabelecimentoIDs, so an empty list matches no
            // rows.
            return context.ContaPagamento.Where(x => x.Conta.EmpresaID == empresaID && x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0 && x.Situacao == 1 && estabelecimentoIDs.Contains(x.Conta.EstabelecimentoID) && x.Conta.Tipo == 1).ToList();
        }

        /// <summary>
        /// Mirror of the previous method for accounts with Tipo 0.
        /// </summary>
        public IList<ContaPagamento> GetPagamentosPorPeriodoPagosContasReceber(DateTime inicio, DateTime fim, int empresaID, List<long> estabelecimentoIDs)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            return context.ContaPagamento.Where(x => x.Conta.EmpresaID == empresaID && x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0 && x.Situacao == 1 && estabelecimentoIDs.Contains(x.Conta.EstabelecimentoID) && x.Conta.Tipo == 0).ToList();
        }

        public IList<ContaPagamento> GetPagamentosPorPeriodoPagosComComissao(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // Any() limits the result to installments whose account has at least one ContaComissao
            // row.
            return context.ContaPagamento.Where(x => x.Conta.EmpresaID == empresaID && x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0 && x.Situacao == 1 && x.Conta.EstabelecimentoID == estabelecimentoID && x.Conta.ContaComissao.Any()).ToList();
        }

        public IList<ContaPagamento> GetPagamentosPorPeriodoAberto(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // Same range and scope as the paid query, but with Situacao 0.
            return context.ContaPagamento.Where(x => x.Conta.EmpresaID == empresaID && x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0 && x.Situacao == 0 && x.Conta.EstabelecimentoID == estabelecimentoID).ToList();
        }

        /// <summary>
        /// Returns installments of one financial account in the period whatever their Situacao.
        /// </summary>
        public IList<ContaPagamento> GetPagamentos(int contaFinanceiraId, DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // The null check guards the .Value access, so installments without a financial account
            // are excluded.
            return context.ContaPagamento.Where(x => x.Conta.EmpresaID == empresaID && x.ContaFinanceiraID != null && x.ContaFinanceiraID.Value == contaFinanceiraId && x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0 && x.Conta.EstabelecimentoID == estabelecimentoID).ToList();
        }

        public IList<ContaPagamento> GetPagamentosPagos(int contaFinanceiraId, DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            return context.ContaPagamento.Where(x => x.Conta.EmpresaID == empresaID && x.ContaFinanceiraID != null && x.Situacao == 1 && x.ContaFinanceiraID.Value == contaFinanceiraId && x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0 && x.Conta.EstabelecimentoID == estabelecimentoID).ToList();
        }

        public IList<ContaPagamento> GetPagamentosPagosEstornados(int contaFinanceiraId, DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // Accepts Situacao 1 or 4, so the result holds both codes for the same account and
            // period.
            return context.ContaPagamento.Where(x => x.Conta.EmpresaID == empresaID && x.ContaFinanceiraID != null && (x.Situacao == 1 || x.Situacao == 4) && x.ContaFinanceiraID.Value == contaFinanceiraId && x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0 && x.Conta.EstabelecimentoID == estabelecimentoID).ToList();
        }

        /// <summary>
        /// Lists Situacao 0 installments on Tipo 0 accounts whose payment method belongs to the
        /// given administradora, filtered and ordered by the account's Emissao date.
        /// </summary>
        public IList<ContaPagamento> GetPagamentosPorEmissaoAdministradoraReceber(long administradoraId, DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // Include eager-loads Conta and FormaPagamento so callers can read them after the
            // query without extra lazy loads.
            return context.ContaPagamento
                .Include(i => i.Conta)
                .Include(i => i.FormaPagamento)
                .Where(x => x.Conta.EmpresaID == empresaID && x.Situacao == 0 && x.Conta.Situacao == 0 && x.Conta.Tipo == 0 && x.FormaPagamento.PessoaID != null && x.FormaPagamento.PessoaID.Value == administradoraId && x.Conta.Emissao.CompareTo(dataInicio) >= 0 && x.Conta.Emissao.CompareTo(datafim) <= 0 && x.Conta.EstabelecimentoID == estabelecimentoID).OrderBy(o => o.Conta.Emissao).ToList();
        }

        /// <summary>
        /// Like the emission variant but filters and orders by Conta.Vencimento, and does not
        /// require Conta.Situacao to be 0.
        /// </summary>
        public IList<ContaPagamento> GetPagamentosPorVencimentoAdministradoraReceber(long administradoraId, DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            return context.ContaPagamento
                .Include(i => i.Conta)
                .Include(i => i.FormaPagamento)
                .Where(x => x.Conta.EmpresaID == empresaID && x.Situacao == 0 && x.Conta.Tipo == 0 && x.FormaPagamento.PessoaID != null && x.FormaPagamento.PessoaID.Value == administradoraId && x.Conta.Vencimento.CompareTo(dataInicio) >= 0 && x.Conta.Vencimento.CompareTo(datafim) <= 0 && x.Conta.EstabelecimentoID == estabelecimentoID).OrderBy(o => o.Conta.Vencimento).ToList();
        }

        public IEnumerable<ContaPagamento> GetPorCaixaPago(long caixaId, int empresaId)
        {
            // No ToList here: the filter on caixa, company and Pago runs in the database each time
            // the result is enumerated.
            return context.ContaPagamento.Where(x => x.CaixaID != null && x.CaixaID.Value == caixaId && x.Conta.EmpresaID == empresaId && x.Situacao == (byte)Enumerador.Financeiro.ContaPagamentoSituacao.Pago);
        }

        public IEnumerable<ContaPagamento> GetRecebimentoSemEstaSincronizada(int empresaId)
        {
            // Selects paid installments of receivable accounts that have no SincronizacaoID or
            // whose sync status is ProblemasAoConsolidar; AsNoTracking means edits to these
            // objects are not saved by the context.
            return context.ContaPagamento.AsNoTracking().Where(w => w.Conta.EmpresaID == empresaId && w.Conta.Tipo == (byte)Enumerador.Financeiro.ContaTipo.ContaReceber && (w.Conta.SincronizacaoID == null || w.Conta.SincronizacaoStatus == (byte)Enumerador.Fiscal.SincronizacaoStatus.ProblemasAoConsolidar) && w.Situacao == (byte)Enumerador.Financeiro.ContaPagamentoSituacao.Pago);
        }

        public decimal GetRecebimentoSemEstaSincronizada(int empresaId, Guid guidConta)
        {
            // Sums Total for the same conditions restricted to one account GUID; DefaultIfEmpty
            // makes an account with no matching installments yield 0 instead of failing on an
            // empty sum.
            return context.ContaPagamento.AsNoTracking().Where(w => w.Conta.GUID == guidConta && w.Conta.EmpresaID == empresaId && w.Conta.Tipo == (byte)Enumerador.Financeiro.ContaTipo.ContaReceber && (w.Conta.SincronizacaoID == null || w.Conta.SincronizacaoStatus == (byte)Enumerador.Fiscal.SincronizacaoStatus.ProblemasAoConsolidar) && w.Situacao == (byte)Enumerador.Financeiro.ContaPagamentoSituacao.Pago).Select(s => s.Total).DefaultIfEmpty().Sum();
        }

        /// <summary>
        /// The where text is appended verbatim after the fixed conditions, so it must begin with a
        /// connector such as AND to form valid SQL.
        /// </summary>
        public IList<ContaPagamentoPagoViewModel> GetPagamentosPorPeriodoPagosPorTipoSQL(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID, string where)
        {
            var dataInicio = inicio.ToString("MM/dd/yyyy 00:00:00.000");
            var datafim = fim.ToString("MM/dd/yyyy 23:59:59.997");
            // The inner join on Pessoa drops accounts without a matching person; the aliases
            // Participante and ValorPago name the columns that SqlQuery maps onto the view model.
            string query = $@"SELECT
                                            CP.ID,
                                            CP.Data,
	                                        C.Emissao,
                                            C.Vencimento,
                                            C.Total,
                                            P.Nome Participante,
	                                        CP.Total ValorPago
                                        FROM
	                                        Financeiro.ContaPagamento CP
	                                        INNER JOIN Financeiro.Conta C ON CP.ContaID = C.ID
                                            INNER JOIN Pessoa P ON C.PessoaID = P.ID
                                        WHERE
	                                        C.EmpresaID = @p0
	                                        AND C.EstabelecimentoID = @p1                                            
	                                        AND CP.Data BETWEEN @p2 AND @p3
                                            AND CP.Situacao = {(byte)Enumerador.Financeiro.ContaPagamentoSituacao.Pago}
                                            {where}";
            // The four arguments fill @p0 to @p3 in order; nothing from where is parameterized.
            return context.Database.SqlQuery<ContaPagamentoPagoViewModel>(query, empresaID, estabelecimentoID, dataInicio, datafim).ToList();
        }
    }
}
