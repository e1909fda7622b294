/*
 * Closes stock periods and answers stock queries for Fechamento over an EntitiesContext. Closing
 * runs the SQL text built by ImplantacaoEmpresa.FechamentoEstoque inside a ReadCommitted
 * TransactionScope, either for each establishment of the user's company or for a single one. The
 * stock queries build raw SELECTs against the table-valued functions fn_ConsultaEstoque and
 * fn_ConsultaEstoquePDV and map the columns into ConsultaEstoqueViewModel rows. The
 * GetConsultaEstoqueQde overloads then add up the Quantidade of those rows. Some methods change
 * context.Database.CommandTimeout and leave it changed, so the timeout a later call on the same
 * context gets depends on which methods ran before it.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Deployment;
using Models;
using Models.dbo;
using Models.Estoque;
using Models.Seguranca;
using Repository.dbo;
using ViewModels.Estoque;
using ViewModels.Gerencia;

namespace Repository.Estoque
{
    public class FechamentoRepository : GenericRepository<Fechamento>
    {
        public FechamentoRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Closes the period for every establishment whose EmpresaID equals the user's. All of
        /// these closings share one transaction, so either every establishment is closed or none
        /// is.
        /// </summary>
        public void Salvar(FechamentoViewModel fechamento, Usuario usuario)
        {
            
            // The database commands below enlist in this ambient scope. If an exception skips
            // Complete, disposing the scope rolls back the closings of the establishments that had
            // already run.
            using (var transaction = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions() { IsolationLevel = IsolationLevel.ReadCommitted }))
                try
                {
                    // If the company has no establishments, the loop does nothing and the empty
                    // transaction still completes.
                    var estabelecimentos = new EstabelecimentoRepository(context).ObterTodos(x => x.EmpresaID == usuario.EmpresaID);
                    foreach (var item in estabelecimentos)
                    { 
                        var sql = ImplantacaoEmpresa.FechamentoEstoque(usuario.EmpresaID, item.ID, fechamento.Periodo);
                        // The timeout is in seconds and is set on the shared context. It stays at
                        // 360 for later commands on this context, including the
                        // single-establishment overload, which sets no timeout of its own.
                        context.Database.CommandTimeout = 360;
                        context.Database.ExecuteSqlCommand(sql);
                    }
                    transaction.Complete();
                }
                catch (System.Exception e)
                {
                    // The new exception carries only the text returned by
                    // Infra.Resource.InnerException.Exception. The caught exception is not
                    // attached as its InnerException.
                    throw new System.Exception(Infra.Resource.InnerException.Exception(e));
                }
                finally
                {
                    // Disposing after Complete commits the work. Disposing without Complete rolls
                    // it back, and this runs before the wrapped exception leaves the method.
                    transaction.Dispose();
                }
        }

        /// <summary>
        /// Closes the period for one establishment. The company comes from usuario, and
        /// estabelecimentoID is passed on as given. The command runs with whatever CommandTimeout
        /// the context currently holds.
        /// </summary>
        public void Salvar(FechamentoViewModel fechamento, Usuario usuario, long estabelecimentoID)
        {
            using (var transaction = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions() { IsolationLevel = IsolationLevel.ReadCommitted }))
                try
                {
                    var sql = ImplantacaoEmpresa.FechamentoEstoque(usuario.EmpresaID, estabelecimentoID, fechamento.Periodo);
                    context.Database.ExecuteSqlCommand(sql);

                    transaction.Complete();
                }
                catch (System.Exception e)
                {
                    throw new System.Exception(Infra.Resource.InnerException.Exception(e));
                }
                finally
                {
                    transaction.Dispose();
                }
        }
        
        /// <summary>
        /// Returns the stock of one item at the database server's current time (GETDATE). The
        /// function receives the literal '0' as its second argument and 0 as its fourth. It returns
        /// one row per combination of lot, serial, sector and position that the function yields.
        /// </summary>
        public List<ConsultaEstoqueViewModel> GetConsultaEstoque(int empresaId, long itemId)
        {
            string sql = string.Format(@"SELECT
			                            ItemID,
			                            ItemNome,
			                            Quantidade,
			                            EstabelecimentoID,
			                            EstabelecimentoNome,
			                            SetorNome,
			                            SetorID,
	                                    Lote,
	                                    Fabricacao,
	                                    Serie,
	                                    Vencimento,
	                                    LinhaId,
	                                    ColunaId
		                            FROM 
			                            [Estoque].[fn_ConsultaEstoque]({0}, '0', GETDATE(), 0, {1}) E", empresaId, itemId);
            // SqlQuery matches result columns to ConsultaEstoqueViewModel properties by name.
            // ToList runs the query right away, so the caller gets rows that are already
            // materialized.
            return context.Database.SqlQuery<ConsultaEstoqueViewModel>(sql).ToList();
        }

        /// <summary>
        /// Filters by establishment, sector and item at the current server time. The establishment
        /// ID is written into the SQL quoted as text, while the sector and item IDs are written as
        /// bare numbers.
        /// </summary>
        public List<ConsultaEstoqueViewModel> GetConsultaEstoque(int empresaId, long estabelecimentoId, long setorId, long itemId)
        {
            string sql = string.Format(@"SELECT
			                            ItemID,
			                            ItemNome,
			                            Quantidade,
			                            EstabelecimentoID,
			                            EstabelecimentoNome,
			                            SetorNome,
			                            SetorID,
	                                    Lote,
	                                    Fabricacao,
	                                    Serie,
	                                    Vencimento,
	                                    LinhaId,
	                                    ColunaId
		                            FROM 
			                            [Estoque].[fn_ConsultaEstoque]({0}, '{1}', GETDATE(), {2}, {3}) E", empresaId, estabelecimentoId, setorId, itemId);
            return context.Database.SqlQuery<ConsultaEstoqueViewModel>(sql).ToList();
        }
        
        /// <summary>
        /// Has the same arguments and columns as the overload above, but reads from
        /// fn_ConsultaEstoquePDV instead of fn_ConsultaEstoque.
        /// </summary>
        public List<ConsultaEstoqueViewModel> GetConsultaEstoqueQdeSQL(int empresaId, long estabelecimentoId, long setorId, long itemId)
        {
            string sql = string.Format(@"SELECT
			                            ItemID,
			                            ItemNome,
			                            Quantidade,
			                            EstabelecimentoID,
			                            EstabelecimentoNome,
			                            SetorNome,
			                            SetorID,
	                                    Lote,
	                                    Fabricacao,
	                                    Serie,
	                                    Vencimento,
	                                    LinhaId,
	                                    ColunaId
		                            FROM 
			                            [Estoque].[fn_ConsultaEstoquePDV]({0}, '{1}', GETDATE(), {2}, {3}) E", empresaId, estabelecimentoId, setorId, itemId);
            return context.Database.SqlQuery<ConsultaEstoqueViewModel>(sql).ToList();
        }

        /// <summary>
        /// Stock as of dtInventario; the date is sent as text, e.g. 2024-03-05 14:30:00 becomes
        /// '20240305 14:30:00'.
        /// </summary>
        public List<ConsultaEstoqueViewModel> GetConsultaEstoque(int empresaId, long estabelecimentoId, long setorId, long itemId, DateTime dtInventario)
        {
            // ToString uses the invariant culture, so the text written here does not depend on the
            // thread culture.
            var data = dtInventario.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);

            // The function's argument order is empresa, establishment, date, sector, item. That is
            // why data is the third format argument even though it is this method's last
            // parameter.
            string sql = string.Format(@"SELECT
			                            ItemID,
			                            ItemNome,
			                            Quantidade,
			                            EstabelecimentoID,
			                            EstabelecimentoNome,
			                            SetorNome,
			                            SetorID,
	                                    Lote,
	                                    Fabricacao,
	                                    Serie,
	                                    Vencimento,
	                                    LinhaId,
	                                    ColunaId
		                            FROM 
			                            [Estoque].[fn_ConsultaEstoque]({0}, '{1}', '{2}', {3}, {4}) E", empresaId, estabelecimentoId, data, setorId, itemId);
            return context.Database.SqlQuery<ConsultaEstoqueViewModel>(sql).ToList();
        }

        /// <summary>
        /// Adds up Quantidade over the fn_ConsultaEstoquePDV rows. An empty result gives 0. Note
        /// that the lot/serial overload below reads fn_ConsultaEstoque instead.
        /// </summary>
        public decimal GetConsultaEstoqueQde(int empresaId, long estabelecimentoId, long setorId, long itemId)
        {
            return GetConsultaEstoqueQdeSQL(empresaId, estabelecimentoId, setorId, itemId).Sum(s => s.Quantidade);
        }

        /// <summary>
        /// Adds up the stock as of a given date through fn_ConsultaEstoque. For example, rows with
        /// Quantidade 3 and 4.5 give 7.5.
        /// </summary>
        public decimal GetConsultaEstoqueQde(int empresaId, long estabelecimentoId, long setorId, long itemId, DateTime data)
        {
            return GetConsultaEstoque(empresaId, estabelecimentoId, setorId, itemId, data).Sum(s => s.Quantidade);
        }

        /// <summary>
        /// Lot and serial must match exactly, by case-sensitive string equality. With lote "A1" and
        /// serie null, only rows whose Lote is "A1" and whose Serie is null count. A row with "a1"
        /// or an empty serial is left out.
        /// </summary>
        public decimal GetConsultaEstoqueQde(int empresaId, long estabelecimentoId, long setorId, long itemId, string lote, string serie)
        {
            return GetConsultaEstoque(empresaId, estabelecimentoId, setorId, itemId).Where(w => w.Lote == lote && w.Serie == serie).Sum(s => s.Quantidade);
        }

        /// <summary>
        /// Returns the stock of one item at a given moment, sending '0' and 0 as the establishment
        /// and sector arguments. For example, 2024-03-05 14:30:00 is sent as '20240305 14:30:00'.
        /// </summary>
        public List<ConsultaEstoqueViewModel> GetConsultaEstoqueBalanco(int empresaId, long itemId, DateTime data)
        {
            var dataInv = data.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);

            string sql = string.Format(@"SELECT
			                            ItemID,
			                            ItemNome,
			                            Quantidade,
			                            EstabelecimentoID,
			                            EstabelecimentoNome,
			                            SetorNome,
			                            SetorID,
	                                    Lote,
	                                    Fabricacao,
	                                    Serie,
	                                    Vencimento,
	                                    LinhaID,
	                                    ColunaID
		                            FROM 
			                            [Estoque].[fn_ConsultaEstoque]({0}, '0', '{1}', 0, {2}) E", empresaId, dataInv, itemId);
            return context.Database.SqlQuery<ConsultaEstoqueViewModel>(sql).ToList();
        }

        /// <summary>
        /// Same as the overload above, except that the sector argument is the supplied setorId
        /// instead of 0.
        /// </summary>
        public List<ConsultaEstoqueViewModel> GetConsultaEstoqueBalanco(int empresaId, long itemId, long setorId, DateTime data)
        {
            var dataInv = data.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);

            string sql = string.Format(@"SELECT
			                            ItemID,
			                            ItemNome,
			                            Quantidade,
			                            EstabelecimentoID,
			                            EstabelecimentoNome,
			                            SetorNome,
			                            SetorID,
	                                    Lote,
	                                    Fabricacao,
	                                    Serie,
	                                    Vencimento,
	                                    LinhaID,
	                                    ColunaID
		                            FROM 
			                            [Estoque].[fn_ConsultaEstoque]({0}, '0', '{1}', {2}, {3}) E", empresaId, dataInv, setorId, itemId);
            return context.Database.SqlQuery<ConsultaEstoqueViewModel>(sql).ToList();
        }

        /// <summary>
        /// Returns the stock of a whole sector at a given date from fn_ConsultaEstoquePDV, with the
        /// item argument fixed at 0.
        /// </summary>
        public List<ConsultaEstoqueViewModel> GetConsultaEstoqueBalancoFuncaoPDV(int empresaId, long estabelecimentoId, long setorId, DateTime data)
        {
            var dataInv = data.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);

            string sql = string.Format(@"SELECT
			                            ItemID,
			                            ItemNome,
			                            Quantidade,
			                            EstabelecimentoID,
			                            EstabelecimentoNome,
			                            SetorNome,
			                            SetorID,
	                                    Lote,
	                                    Fabricacao,
	                                    Serie,
	                                    Vencimento,
	                                    LinhaID,
	                                    ColunaID
		                            FROM 
			                            [Estoque].[fn_ConsultaEstoquePDV]({0}, '{1}', '{2}', {3}, 0) E", empresaId, estabelecimentoId, dataInv, setorId);

            // Set before the query runs. Like the closing method's 360, the 120-second value stays
            // on the context for any later commands on it.
            context.Database.CommandTimeout = 120;

            return context.Database.SqlQuery<ConsultaEstoqueViewModel>(sql).ToList();
        }

        /// <summary>
        /// Matches GetConsultaEstoque with a date, except that it reads fn_ConsultaEstoquePDV
        /// instead of fn_ConsultaEstoque.
        /// </summary>
        public List<ConsultaEstoqueViewModel> GetConsultaEstoqueAtual(int empresaId, long estabelecimentoId, long setorId, long itemId, DateTime data)
        {
            var dataInv = data.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
            string sql = string.Format(@"SELECT
			                            ItemID,
			                            ItemNome,
			                            Quantidade,
			                            EstabelecimentoID,
			                            EstabelecimentoNome,
			                            SetorNome,
			                            SetorID,
	                                    Lote,
	                                    Fabricacao,
	                                    Serie,
	                                    Vencimento,
	                                    LinhaID,
	                                    ColunaID
		                            FROM 
			                            [Estoque].[fn_ConsultaEstoquePDV]({0}, '{1}', '{2}', {3}, {4}) E", empresaId, estabelecimentoId, dataInv, setorId, itemId);
            return context.Database.SqlQuery<ConsultaEstoqueViewModel>(sql).ToList();
        }

        /// <summary>
        /// Compares periods as yyyyMM integers, inclusive at both ends, and ignores days and times.
        /// For example, inicio 2024-01-20 and fim 2024-03-02 give 202401 and 202403, so periods
        /// 202401, 202402 and 202403 of the company are returned.
        /// </summary>
        public IList<Fechamento> GetPorPeriodo(DateTime inicio, DateTime fim, int empresa)
        {
            int dataInicio = Convert.ToInt32(inicio.ToString("yyyyMM"));
            int datafim = Convert.ToInt32(fim.ToString("yyyyMM"));
            return context.Fechamento.Where(x => x.EmpresaID == empresa && x.Periodo.CompareTo(dataInicio) >= 0 && x.Periodo.CompareTo(datafim) <= 0).ToList();
        }

        /// <summary>
        /// Projects a closing and its items into an anonymous object, with Deletado always set to 0
        /// on each item. fechamento.Estabelecimento must not be null, or the read of its GUID
        /// throws. The FechamentoItem projection is a deferred Select: it reads each i.Item only
        /// when the result is enumerated, for example during serialization, so those navigations
        /// must still be loadable at that point.
        /// </summary>
        public object GetJson(Fechamento fechamento, string v)
        {
            return new
            {
                fechamento.ID,
                fechamento.GUID,
                fechamento.Inclusao,
                fechamento.Edicao,
                fechamento.Periodo,
                fechamento.EmpresaID,
                fechamento.EstabelecimentoID,
                EstabelecimentoGUID = fechamento.Estabelecimento.GUID,
                fechamento.PeriodoData,
                fechamento.Status,
                FechamentoItem = fechamento.FechamentoItem.Select(i => new
                {
                    i.ID,
                    i.GUID,
                    i.Inclusao,
                    i.Edicao,
                    Deletado = 0,
                    i.FechamentoID,
                    i.Periodo,
                    i.EmpresaID,
                    i.EstabelecimentoID,
                    i.SetorID,
                    i.ItemID,
                    ItemGUID = i.Item.GUID,
                    i.Quantidade,
                    i.Custo
                })
            };
        }
    }
}
