/*
 * Builds three cash-register reports by composing raw SQL strings, running them through the Entity
 * Framework context's SqlQuery, and, for two of them, folding the flat rows into day-by-item
 * grids. RelatorioPorFormaPagamento totals CaixaValor by payment method and day, and
 * RelatorioFechamentoEstabelecimento totals closing values by establishment and day. Both fill
 * every grid cell that has no value and then filter and sort the lists. ExtratoDeCaixa returns a
 * flat statement that merges financial accounts and outgoing movements for one register. Every
 * comma-separated ID list from the filters goes through ApenasIdsNumericos before it is placed
 * inside an SQL IN clause.
 */
using Models.Movimentacao;
using Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using ViewModels.Financeiro;
using ViewModels.Movimentacao;

namespace Repository.Movimentacao
{
    public partial class CaixaRepository : GenericRepository<Caixa>
    {
        public CaixaPorFormaPagamentoRelatorioRetornoPaiViewModel RelatorioPorFormaPagamento(CaixaPorFormaPagamentoRelatorioFiltroViewModel filtros)
        {
            // The day range runs from midnight of Inicio to 23:59:59.997 of Fim, the last instant
            // SQL Server datetime can hold before the next midnight, so the whole last day is
            // included; when Inicio and Fim fall on the same day, the report covers just that day.
            string inicio = filtros.Inicio.ToString("MM/dd/yyyy 00:00:00.000");
            string fim = filtros.Fim.ToString("MM/dd/yyyy 23:59:59.997");

            // Filtros
            string whereAdicional = " AND C.EstabelecimentoID IN ("+ ApenasIdsNumericos(filtros.EstabelecimentoIDs) + ")";
            if(!string.IsNullOrEmpty(filtros.FrenteCaixaIDs))
                whereAdicional += " AND C.FrenteCaixaID IN (" + ApenasIdsNumericos(filtros.FrenteCaixaIDs) + ")";
            // The value 10 means "no filter" for both Situacao and CaixaRecalculado, so any other
            // value adds an equality test, for example 1 becomes "AND C.Situacao = 1".
            if(filtros.Situacao != 10)
                whereAdicional += String.Format(" AND C.Situacao = {0}", filtros.Situacao);
            if(filtros.CaixaRecalculado != 10)
                whereAdicional += String.Format(" AND C.CaixaRecalculado = {0}", filtros.CaixaRecalculado);

            // SQL
            string sql = String.Format(
                @"SELECT
                                        C.Inicio,                                
	                                    C.Situacao,
	                                    C.CaixaRecalculado,
                                        CV.FormaPagamentoID,
	                                    FP.Nome FormaPagamentoNome,
                                        Fp.Tipo FormaPagamentoTipo,
                                        Fp.OperacaoTipo FormaPagamentoOperacaoTipo,
                                        SUM(CV.ValorInformado) ValorInformado,
	                                    SUM(CV.ValorReInformado) ValorReInformado
                                    FROM
                                        Movimentacao.CaixaValor CV
                                        INNER JOIN Movimentacao.Caixa C ON CV.CaixaID = C.ID
                                        INNER JOIN Financeiro.FormaPagamento FP ON CV.FormaPagamentoID = FP.ID
                                    WHERE                           
                                        C.EmpresaID = {0}
                                        AND C.Inicio BETWEEN '{1}' AND '{2}'
                                        {3}
                                    GROUP BY
                                        C.Inicio, C.Situacao, CV.FormaPagamentoID,FP.Nome, Fp.Tipo, Fp.OperacaoTipo, C.CaixaRecalculado
                                    ORDER BY
                                        C.Inicio",
                                        filtros.EmpresaId, inicio, fim, whereAdicional
            );

            // SqlQuery maps result columns to properties by name, so the column aliases in the
            // SELECT (FormaPagamentoNome, ValorReInformado, and so on) must match the view model's
            // properties. Because the query groups by the full C.Inicio timestamp, one calendar
            // day can return several rows for the same method.
            var lista = context.Database.SqlQuery<CaixaPorFormaPagamentoRelatorioRetornoViewModel>(sql).ToList();
            var retorno = new CaixaPorFormaPagamentoRelatorioRetornoPaiViewModel();

            // Cria hierarquia no retorno + popula valores
            foreach (var item in lista)
            {
                // These linear lookups either find the entry built by an earlier row or create a
                // detached one; the new object only joins its list further down, once its MinValue
                // or zero marker shows that it is new.
                var pagamentoRelatorio = retorno.Pagamentos.FirstOrDefault(f => f.FormaPagamentoID == item.FormaPagamentoID);
                if (pagamentoRelatorio == null)
                    pagamentoRelatorio = new CaixaPorFormaPagamentoRelatorioRetornoViewModel();

                // Days are matched on the Date part only, so rows with different Inicio times on
                // the same day land in the same entry.
                var diaRelatorio = retorno.Dias.FirstOrDefault(f => f.Dia.Date == item.Inicio.Date);
                if (diaRelatorio == null)
                    diaRelatorio = new CaixaPorFormaPagamentoRelatorioRetornoDiaViewModel();

                var detalheRelatorio = pagamentoRelatorio.Dias.FirstOrDefault(f => f.Dia.Date == item.Inicio.Date);
                if (detalheRelatorio == null)
                    detalheRelatorio = new CaixaPorFormaPagamentoRelatorioRetornoDiaViewModel();

                // A recalculated register reports its re-entered amount and any other register
                // reports the first informed amount; the day total below makes the same choice.
                if (item.CaixaRecalculado)
                    detalheRelatorio.Valor += item.ValorReInformado;
                else
                    detalheRelatorio.Valor += item.ValorInformado;

                // The Dia field is still MinValue only on a new object, so this tells a new entry
                // from one already in the list. It is added once. On later rows of the same day
                // and method, the value is added to.
                if (detalheRelatorio.Dia == DateTime.MinValue)
                {
                    // The stored Dia keeps the time of the first row for that day, but later
                    // matches compare only the Date part, so the time has no effect on grouping.
                    detalheRelatorio.Dia = item.Inicio;
                    pagamentoRelatorio.Dias.Add(detalheRelatorio);
                }

                // The day total adds every row, as the per-method entry does for its method.
                diaRelatorio.Valor += item.CaixaRecalculado ? item.ValorReInformado : item.ValorInformado;
                if (diaRelatorio.Dia == DateTime.MinValue)
                {
                    diaRelatorio.Dia = item.Inicio;
                    retorno.Dias.Add(diaRelatorio);
                }

                // A FormaPagamentoID of zero marks a payment entry created in this pass, so its
                // identifying fields are copied from the first row of that method and the entry is
                // added once.
                if (pagamentoRelatorio.FormaPagamentoID == 0)
                {
                    pagamentoRelatorio.FormaPagamentoID = item.FormaPagamentoID;
                    pagamentoRelatorio.FormaPagamentoNome = item.FormaPagamentoNome;
                    pagamentoRelatorio.FormaPagamentoOperacaoTipo = item.FormaPagamentoOperacaoTipo;
                    pagamentoRelatorio.FormaPagamentoTipo = item.FormaPagamentoTipo;
                    retorno.Pagamentos.Add(pagamentoRelatorio);
                }
            }

            // Preenche dias que nao tiveram valor
            foreach (var item in retorno.Dias)
            {
                foreach (var perfil in retorno.Pagamentos)
                {
                    var x = perfil.Dias.FirstOrDefault(f => f.Dia.Date == item.Dia.Date);
                    if (x == null)
                    {
                        x = new CaixaPorFormaPagamentoRelatorioRetornoDiaViewModel();
                        x.Dia = item.Dia;
                        perfil.Dias.Add(x);
                    }
                }
            }
            
            // Ordena lista
            retorno.Pagamentos = retorno.Pagamentos.Where(w => w.TotalDia > 0).
                OrderBy(o => o.FormaPagamentoNome).ToList();
            
            return retorno;
        }

        public List<ExtratoCaixaViewModel> ExtratoDeCaixa(ExtratoCaixaFiltroViewModel filtros)
        {
            // The date and time strings are joined and parsed by Convert.ToDateTime, then
            // rewritten with the seconds forced to 00.000 at the start and 59.997 at the end, so
            // both boundary minutes are included in full. For example, 08:15 to 17:30 becomes
            // 08:15:00.000 to 17:30:59.997.
            var inicio = Convert.ToDateTime(filtros.Inicio + " " + filtros.InicioHora).ToString("yyyy-MM-dd HH:mm:00.000");
            var fim = Convert.ToDateTime(filtros.Fim + " " + filtros.FimHora).ToString("yyyy-MM-dd HH:mm:59.997");

            // These conditions apply to the outer CombinedResults columns, and Inicio is the
            // linked register's Inicio. Rows whose LEFT JOIN found no Caixa have a NULL Inicio,
            // fail the BETWEEN, and are left out.
            var where = String.Format(" AND Inicio BETWEEN '{0}' AND '{1}' AND FrenteCaixaID = {2} ", inicio, fim, filtros.FrenteCaixaID);
            // If the cleaned list is exactly "0", the first test is true and every person passes;
            // otherwise PessoaID must be in the list.
            if (!string.IsNullOrEmpty(filtros.ColaboradorIDs))
                where += String.Format("AND ('{0}' = '0' OR (PessoaID IN ({0})))", ApenasIdsNumericos(filtros.ColaboradorIDs));
            // Tipo here is the payment method's FP.Tipo from the inner selects, not TipoConta, and
            // -1 disables the filter.
            if (filtros.Tipo != -1)
                where += "AND Tipo = " + filtros.Tipo;
            // The session text is the only value passed as a parameter, and it matches any
            // register GUID that contains it.
            if (!string.IsNullOrEmpty(filtros.Sessao))
                where += " AND GUID LIKE '%' + @sessao + '%' ";

            // The first branch lists financial accounts tied to a register, and the second lists
            // movements with Natureza = -1. Each branch joins one row per payment, but the outer
            // select leaves out the payment columns, so DISTINCT folds those extra rows back into
            // one line per account or movement. The rows are ordered by register start and then by
            // emission.
            string sql = string.Format(@"SELECT DISTINCT
                                        Emissao,
                                        TipoConta,
                                        Codigo,
                                        Total,
                                        PlanoContaNome,
                                        Inicio,
                                        InicioHora,
                                        Conclusao,
                                        ConclusaoHora,
                                        Situacao,
                                        CaixaRecalculado,
                                        ID,
                                        GUID,
                                        Historico,
                                        CaixaAdiantamentoGUID
                                    FROM (
                                        SELECT
                                            FC.Emissao,
                                            FC.Tipo TipoConta,
                                            FP.Tipo,
                                            NULL Codigo,
                                            FC.Total,
                                            FC.PlanoContaNome,
                                            C.FrenteCaixaID,
                                            C.Inicio,
                                            C.InicioHora,
                                            C.Conclusao,
                                            C.ConclusaoHora,
                                            C.ID,
                                            C.GUID,
                                            C.PessoaID,
                                            C.Situacao,
                                            C.CaixaRecalculado,
                                            FC.Historico,
		                                    NULL CaixaAdiantamentoGUID,
		                                    FC.EmpresaID,
		                                    FC.EstabelecimentoID
                                        FROM
                                            Financeiro.Conta FC
                                            INNER JOIN Financeiro.ContaPagamento CP ON CP.ContaID = FC.ID
                                            LEFT JOIN Financeiro.FormaPagamento FP ON FP.ID = CP.FormaPagamentoID
                                            LEFT JOIN Movimentacao.Caixa C ON C.ID = FC.CaixaID

                                        UNION ALL

                                        SELECT
                                            M.Emissao,
                                            NULL TipoConta,
                                            FP.Tipo,
                                            M.Codigo,
                                            M.Total,
                                            NULL PlanoContaNome,
                                            C.FrenteCaixaID,
                                            C.Inicio,
                                            C.InicioHora,
                                            C.Conclusao,
                                            C.ConclusaoHora,
                                            C.ID,
                                            C.GUID,
                                            C.PessoaID,
                                            C.Situacao,
                                            C.CaixaRecalculado,
                                            M.Observacao Historico,
		                                    MP.CaixaAdiantamentoGUID,
		                                    M.EmpresaID,
		                                    M.EstabelecimentoID
                                        FROM
                                            Movimentacao.Movimento M
                                            INNER JOIN Movimentacao.MovimentoFormaPagamento MP ON M.ID = MP.MovimentoID
                                            LEFT JOIN Financeiro.FormaPagamento FP ON FP.ID = MP.FormaPagamentoID
                                            LEFT JOIN Movimentacao.Caixa C ON C.ID = M.CaixaID
                                        WHERE
                                            M.Natureza = -1
                                    ) AS CombinedResults
                                    WHERE
                                        EmpresaID = {0}
                                        AND EstabelecimentoID = {1}
                                        {2}
                                    ORDER BY Inicio, Emissao;", 
                                        filtros.EmpresaID, filtros.EstabelecimentoID, where
            );

            // @sessao is always supplied, as an empty string when Sessao is null, even when the
            // WHERE text does not reference it.
            return context.Database.SqlQuery<ExtratoCaixaViewModel>(sql, new SqlParameter("@sessao", filtros.Sessao ?? string.Empty)).ToList();
        }

        public  CaixaFechamentoResultadoRelatorio RelatorioFechamentoEstabelecimento(CaixaFechamentoRelatorioFiltroViewModel filtros)
        {
            string inicio = filtros.Inicio.ToString("MM/dd/yyyy 00:00:00.000");
            string fim = filtros.Fim.ToString("MM/dd/yyyy 23:59:59.997");

            // Filtros
            string tipo = "";
            string whereAdicional = " AND C.EstabelecimentoID IN (" + ApenasIdsNumericos(filtros.EstabelecimentoIDs) + ")";
            // When Periodo is 0, registers are selected and grouped by their start timestamp; any
            // other value uses the conclusion timestamp. The chosen column name is written into
            // the SELECT, GROUP BY and ORDER BY of the query.
            if (filtros.Periodo == 0)
            {
                whereAdicional += " AND C.Inicio BETWEEN '" + inicio + "' AND '" + fim + "'";
                tipo = "C.Inicio";
            }
            else
            {
                whereAdicional += " AND C.Conclusao BETWEEN '" + inicio + "' AND '" + fim + "'";
                tipo = "C.Conclusao";
            }

            if (!string.IsNullOrEmpty(filtros.FrenteCaixaIDs))
                whereAdicional += " AND C.FrenteCaixaID IN (" + ApenasIdsNumericos(filtros.FrenteCaixaIDs) + ")";
            if (!string.IsNullOrEmpty(filtros.UsuarioIDs))
                whereAdicional += " AND C.PessoaID IN ($" + ApenasIdsNumericos(filtros.UsuarioIDs) + ")";

            // SQL
            string sql = string.Format(
                @"SELECT
	                                    {2} Dia,
	                                    E.ID EstabelecimentoID,
	                                    E.Nome EstabelecimentoNome,
	                                    SUM(CV.ValorConclusao) Valor
                                    FROM
	                                    Movimentacao.CaixaValor CV
	                                    INNER JOIN Movimentacao.Caixa C ON CV.CaixaID = C.ID
	                                    INNER JOIN Estabelecimento E ON C.EstabelecimentoID = E.ID
                                    WHERE                           
                                        C.EmpresaID = {0}
                                        {1}
                                    GROUP BY
                                        {3}, E.ID, E.Nome
                                    ORDER BY
                                        {4}", filtros.EmpresaId, whereAdicional, tipo, tipo, tipo
            );

            // Each row holds one timestamp and one establishment with the sum of ValorConclusao,
            // so a calendar day can appear in several rows and is merged below by its Date part.
            var lista = context.Database.SqlQuery<CaixaFechamentoRelatorioRetornoEstabelecimentoViewModel>(sql).ToList();
            var retorno = new CaixaFechamentoResultadoRelatorio();

            // Cria hierarquia no retorno + popula valores
            foreach (var item in lista)
            {
                // Three entries are resolved for each row: the day, the establishment's overall
                // total, and the establishment's cell inside that day. New objects are recognised
                // later by their Dia still being MinValue.
                var diaRelatorio = retorno.Dias.FirstOrDefault(f => f.Dia.Date == item.Dia.Date);
                if (diaRelatorio == null)
                    diaRelatorio = new CaixaFechamentoRelatorioRetornoDiaViewModel();

                var estabelecimentoRelatorio = retorno.Estabelecimentos.FirstOrDefault(f => f.EstabelecimentoID == item.EstabelecimentoID);
                if (estabelecimentoRelatorio == null)
                    estabelecimentoRelatorio = new CaixaFechamentoRelatorioRetornoEstabelecimentoViewModel();

                var detalheRelatorio = diaRelatorio.Estabelecimentos.FirstOrDefault(f => f.EstabelecimentoID == item.EstabelecimentoID);
                if (detalheRelatorio == null)
                {
                    detalheRelatorio = new CaixaFechamentoRelatorioRetornoEstabelecimentoViewModel();
                    detalheRelatorio.Valor = 0;
                }
                detalheRelatorio.Valor += item.Valor;

                // A cell is added to its day only on first use. Later rows for the same day and
                // establishment only add to its Valor, which was set to zero on creation.
                if (detalheRelatorio.Dia == DateTime.MinValue)
                {
                    detalheRelatorio.Dia = item.Dia;
                    detalheRelatorio.EstabelecimentoID = item.EstabelecimentoID;
                    detalheRelatorio.EstabelecimentoNome = item.EstabelecimentoNome;
                    diaRelatorio.Estabelecimentos.Add(detalheRelatorio);
                }

                estabelecimentoRelatorio.Valor += item.Valor;
                // The overall entry keeps the Dia of the establishment's first row, and that Dia
                // is later copied into the cells created for days where the establishment has no
                // value.
                if (estabelecimentoRelatorio.Dia == DateTime.MinValue)
                {
                    estabelecimentoRelatorio.Dia = item.Dia;
                    estabelecimentoRelatorio.EstabelecimentoID = item.EstabelecimentoID;
                    estabelecimentoRelatorio.EstabelecimentoNome = item.EstabelecimentoNome;
                    retorno.Estabelecimentos.Add(estabelecimentoRelatorio);
                }

                // The day is added to retorno.Dias only after its cells were handled, which is why
                // a new day with its first cell can be built from the same row.
                if (diaRelatorio.Dia == DateTime.MinValue)
                {
                    diaRelatorio.Dia = item.Dia;
                    retorno.Dias.Add(diaRelatorio);
                }
            }

            // Preenche estabelecimentos que nao tiveram valor no dia
            foreach (var item in retorno.Estabelecimentos)
            {
                foreach (var perfil in retorno.Dias)
                {
                    var x = perfil.Estabelecimentos.FirstOrDefault(f => f.EstabelecimentoID == item.EstabelecimentoID);
                    if (x == null)
                    {
                        x = new CaixaFechamentoRelatorioRetornoEstabelecimentoViewModel();
                        x.Dia = item.Dia;
                        x.EstabelecimentoID = item.EstabelecimentoID;
                        x.EstabelecimentoNome = item.EstabelecimentoNome;
                        perfil.Estabelecimentos.Add(x);
                    }
                }
            }

            // Ordena lista
            for (int i = 0; i < retorno.Dias.Count(); i++)
                retorno.Dias[i].Estabelecimentos = retorno.Dias[i].Estabelecimentos.OrderBy(o => o.EstabelecimentoNome).ToList();
            // Days whose TotalEstabelecimento is not above zero are dropped, and the remaining
            // days are put in date order.
            retorno.Dias = retorno.Dias.Where(w => w.TotalEstabelecimento > 0).OrderBy(o => o.Dia).ToList();
            retorno.Estabelecimentos = retorno.Estabelecimentos.OrderBy(o => o.EstabelecimentoNome).ToList();

            return retorno;
        }

        /// <summary>
        /// Splits on commas, trims each piece, keeps only pieces that long.TryParse accepts, and
        /// joins them again with commas. For example "1, 2,x,3" becomes "1,2,3". Null or empty
        /// input is returned as it is, and input with no numeric piece gives an empty string. A
        /// signed piece such as "-5" is kept.
        /// </summary>
        private static string ApenasIdsNumericos(string ids)
        {
            if (string.IsNullOrEmpty(ids))
                return ids;
            long numero;
            return string.Join(",", ids.Split(',').Select(s => s.Trim()).Where(s => long.TryParse(s, out numero)));
        }
    }
}
