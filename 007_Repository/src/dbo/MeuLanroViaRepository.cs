/*
 * Builds a sales dashboard from raw SQL over Movimentacao.Movimento, filtered by company, a list
 * of establishments and an emission date range. DashboardHome runs four queries in sequence. The
 * first returns one aggregate row of gross, discount, surcharge, freight and net totals. The other
 * three return net totals grouped and ordered by seller name, cashier name and establishment name.
 * Every query shares the same WHERE clause and the same comma-separated placeholder list, and
 * Parametros supplies the matching values.
 */
using Library;
using Models;
using Models.dbo;
using ViewModels.dbo;
using Repository.Movimentacao;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace Repository.dbo
{
    /// <summary>
    /// The base is typed to Cargo, but the dashboard reads movements through context.Database raw
    /// SQL rather than through that entity set.
    /// </summary>
    public class MeuLanroViaRepository : GenericRepository<Cargo>
    {
        public MeuLanroViaRepository(EntitiesContext context)
            : base(context)
        {

        }

        public MeuLanroViaHomeViewModel DashboardHome(MeuLanroViaFiltroViewModel filtros)
        {
            // Runs before anything reads filtros, since the placeholder list and every Parametros
            // call below use its Estabelecimentos and formatted dates.
            filtros.Atualiza();

            // Creates one named placeholder per establishment, numbered by position. For two
            // establishments this gives "@Estabelecimento0,@Estabelecimento1", the same names
            // Parametros creates, so each entry in the IN list is bound to one value.
            var estabelecimentos = string.Join(",", filtros.Estabelecimentos.Select((s, i) => "@Estabelecimento" + i));

            // The query aggregates without GROUP BY, so SQL Server returns exactly one row even
            // when nothing matches (with NULL sums), which is why indexing [0] below finds a row.
            var sql = string.Format(@"SELECT
	                                                SUM(SubTotal) FaturamentoBruto,
	                                                SUM(Desconto) FaturamentoDesconto,
	                                                SUM(Acrescimo) FaturamentoAcrescimo,
	                                                SUM(Frete) FaturamentoFrete,
	                                                SUM(Total) FaturamentoLiquido
                                                FROM
	                                                Movimentacao.Movimento
                                                WHERE
	                                                EmpresaID = @EmpresaID
	                                                AND EstabelecimentoID IN ({0})
	                                                AND Emissao BETWEEN @Inicio AND @Fim
                                                    AND Situacao = 1",
                estabelecimentos);

            // Parametros is called again for each query because an SqlParameter can belong to only
            // one command's parameter collection at a time, so one array cannot serve several
            // queries.
            var viewModel = context.Database.SqlQuery<MeuLanroViaHomeViewModel>(sql,
                Parametros(filtros)).ToList()[0];

            #region Por Vendedor

            // Uses the same filter as the totals query, joined to Pessoa through the seller;
            // sellers who share a name are summed into one row.
            sql = string.Format(@"SELECT
	                                            P.Nome,
	                                            SUM(Total) Valor
                                            FROM
	                                            Movimentacao.Movimento M
	                                            INNER JOIN Pessoa P ON M.VendedorID = P.ID
                                            WHERE
	                                            M.EmpresaID = @EmpresaID
	                                            AND M.EstabelecimentoID IN ({0})
	                                            AND M.Emissao BETWEEN @Inicio AND @Fim
                                                AND M.Situacao = 1
                                            GROUP BY
	                                            P.Nome
                                            ORDER BY 
	                                            P.Nome",
                estabelecimentos);

            viewModel.TotaisPorVendedor = context.Database.SqlQuery<MeuLanroViaPorValorViewModel>(sql,
                Parametros(filtros)).ToList();

            #endregion

            #region Por Caixa

            // Reaches the cashier's Pessoa through Movimentacao.Caixa; movements whose CaixaID has
            // no matching Caixa row drop out of the inner join.
            sql = string.Format(@"SELECT
	                                            P.Nome,
	                                            SUM(Total) Valor
                                            FROM
	                                            Movimentacao.Movimento M
	                                            INNER JOIN Movimentacao.Caixa C ON M.CaixaID = C.ID
	                                            INNER JOIN Pessoa P ON C.PessoaID = P.ID
                                            WHERE
	                                            M.EmpresaID = @EmpresaID
	                                            AND M.EstabelecimentoID IN ({0})
	                                            AND M.Emissao BETWEEN @Inicio AND @Fim
	                                            AND M.Situacao = 1
                                            GROUP BY
	                                            P.Nome
                                            ORDER BY 
	                                            P.Nome",

                            estabelecimentos);

            viewModel.TotaisPorCaixa = context.Database.SqlQuery<MeuLanroViaPorValorViewModel>(sql,
                Parametros(filtros)).ToList();

            #endregion

            #region Estabelecimentos

            // Groups by establishment name; the IN filter means only selected establishments that
            // have matching movements appear.
            sql = string.Format(@"SELECT
														E.Nome,
														SUM(Total) Valor
													FROM
														Movimentacao.Movimento M
														INNER JOIN Estabelecimento E ON M.EstabelecimentoID = E.ID
													WHERE
														M.EmpresaID = @EmpresaID
														AND M.EstabelecimentoID IN ({0})
														AND M.Emissao BETWEEN @Inicio AND @Fim
														AND M.Situacao = 1
													GROUP BY
														E.Nome
													ORDER BY 
														E.Nome",
                estabelecimentos);

            viewModel.TotaisPorEstabelecimento = context.Database.SqlQuery<MeuLanroViaPorValorViewModel>(sql,
                Parametros(filtros)).ToList();

            #endregion
            return viewModel;
        }

        private static object[] Parametros(MeuLanroViaFiltroViewModel filtros)
        {
            var parametros = new List<object>
            {
                new SqlParameter("@EmpresaID", filtros.EmpresaID),
                new SqlParameter("@Inicio", filtros.InicioDataFormatado),
                new SqlParameter("@Fim", filtros.FimDataFormatado)
            };
            // Follows the same index-based naming as the placeholder list in DashboardHome;
            // changing one side without the other leaves placeholders unbound.
            parametros.AddRange(filtros.Estabelecimentos.Select((s, i) => new SqlParameter("@Estabelecimento" + i, s)));
            return parametros.ToArray();
        }
    }
}
