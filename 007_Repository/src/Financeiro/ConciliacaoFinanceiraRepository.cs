/*
 * Reads financial reconciliation records for one company through the context held by the generic
 * repository base. A single record can be loaded with its three item collections, an
 * establishment's records listed without change tracking, or a filtered search run as raw SQL
 * mapped to view models. Every query is scoped by company id, and the list and search also by
 * establishment.
 */
using Models;
using Models.Financeiro;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using ViewModels.Financeiro;

namespace Repository.Financeiro
{
    public partial class ConciliacaoFinanceiraRepository : GenericRepository<ConciliacaoFinanceira>
    {
        public ConciliacaoFinanceiraRepository(EntitiesContext context) : base(context) { }

        public ConciliacaoFinanceira ObterPorIdComIncludes(long id, int empresaId)
        {
            // Returns null when no record matches, including when the id exists but belongs to
            // another company; the three collections are loaded eagerly with the record.
            return
                this.context.ConciliacaoFinanceira
                    .Include(i => i.ConciliacaoFinanceiraItemJaConciliadas)
                    .Include(i => i.ConciliacaoFinanceiraItemNaoConciliadas)
                    .Include(i => i.ConciliacaoFinanceiraItemNaoEncontrada)
                    .FirstOrDefault(f => f.ID == id && f.EmpresaID == empresaId);
        }

        public IEnumerable<ConciliacaoFinanceira> ObterTodosPorEstabelecimento(int empresaId, long estabelecimentoId)
        {
            // The query is deferred and untracked, so it runs when enumerated and needs the
            // context still open, and edits to the returned entities are not saved by this
            // context.
            return this.context.ConciliacaoFinanceira.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId);
        }

        public List<ConciliacaoFinanceiraViewModel> Pesquisar(ConciliacaoFinanceiraFiltrosViewModel filtros)
        {
            // The tipo value picks the date column: 1 is Fim, 2 Inclusao, 3 DataConciliacao, and
            // any other value falls back to Inicio; only these fixed literals reach the SQL text.
            var campo = "CF.Inicio";
            if (filtros.tipo == 1)
                campo = "CF.Fim";
            else if (filtros.tipo == 2)
                campo = "CF.Inclusao";
            else if (filtros.tipo == 3)
                campo = "CF.DataConciliacao";

            // The bounds are sent as strings spanning from midnight of the start day to
            // 23:59:59.997 of the end day, the last instant a SQL Server datetime can hold, so
            // BETWEEN covers both whole days.
            var parametros = new List<object>
            {
                new SqlParameter("@empresaId", filtros.empresaId),
                new SqlParameter("@estabelecimentoId", filtros.estabelecimentoId),
                new SqlParameter("@inicio", filtros.inicio.ToString("yyyyMMdd") + " 00:00:00.000"),
                new SqlParameter("@fim", filtros.fim.ToString("yyyyMMdd") + " 23:59:59.997")
            };

            var filtroSituacao = "";
            // A situacao of 10 adds no status condition; any other value filters on it exactly.
            if (filtros.situacao != 10)
            {
                filtroSituacao = " AND CF.Situacao = @situacao";
                parametros.Add(new SqlParameter("@situacao", filtros.situacao));
            }

            // Zero or a negative id skips the account condition, which is appended to the same
            // extra-filter string.
            if (filtros.contaFinanceiraId > 0)
            {
                filtroSituacao += " AND CF.ContaFinanceiraID = @contaFinanceiraId";
                parametros.Add(new SqlParameter("@contaFinanceiraId", filtros.contaFinanceiraId));
            }

            // Both LEFT JOINs keep reconciliations lacking an account or administrator, leaving
            // those names null; column aliases must match the view model's property names for
            // mapping.
            var sql =
                    $@"SELECT 
	                                    CF.ID,
                                        CF.Inclusao,
                                        CF.Inicio,
                                        CF.Fim,
                                        CF.Tipo,
                                        CF.Situacao,
                                        CF.PeriodoTipo,
                                        CF.Conciliador,
                                        CF.Por,
                                        CF.Total,
                                        CF.TotalTaxaAntecipacao,
                                        CF.TotalDiferenca,
                                        CF.TotalReceber,
                                        CF.TotalTaxaAdministracao,
                                        CF.TotalAjusteDebito,
                                        CF.TotalValorExtrato,
                                        CF.TotalTaxaAdministracaoExtrato,
                                        CF.TotalTaxaAntecipacaoExtrato,
                                        CF.TotalLiquidoExtrato,
                                        CF.QtdeExtrato,                                        
                                        C.Nome ContaFinanceiraNome,
                                        P.Nome Administradora
                                    FROM
	                                    Financeiro.ConciliacaoFinanceira CF
	                                    LEFT JOIN Financeiro.ContaFinanceira C ON CF.ContaFinanceiraID = C.ID	                                    
                                        LEFT JOIN Pessoa P ON CF.AdministradoraID = P.ID
                                    WHERE 
	                                    CF.EmpresaID = @empresaId
	                                    AND CF.EstabelecimentoID = @estabelecimentoId	                                    
	                                    AND {campo} BETWEEN @inicio AND @fim
	                                    {filtroSituacao}";

            // Runs at once and returns an empty list when nothing matches.
            return this.context.Database.SqlQuery<ConciliacaoFinanceiraViewModel>(sql, parametros.ToArray()).ToList();
        }
    }
}
