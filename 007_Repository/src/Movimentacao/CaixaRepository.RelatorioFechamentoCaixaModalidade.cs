/*
 * Builds a company's cash-closing report from raw SQL run through the context's Database.SqlQuery,
 * either per front-cash register or per payment modality. Both public methods build the same WHERE
 * fragment from the filter: establishments, a date window on the opening or closing timestamp, and
 * optional registers and users. They sum values in SQL, then reshape the rows in memory into a
 * per-day list and a whole-period list. Each day is padded to hold an entry for every key in the
 * whole-period list, and both levels are sorted the same way so entries line up.
 */
using Enumerador;
using Models.Movimentacao;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using ViewModels.Movimentacao;

namespace Repository.Movimentacao
{
    public partial class CaixaRepository : GenericRepository<Caixa>
    {
        /// <summary>
        /// Keeps only the comma-separated tokens that parse as long, trimmed and rejoined with
        /// commas; for example " 5, x ,7" becomes "5,7". Null or empty input is returned unchanged.
        /// </summary>
        private static string SomenteIDsNumericos(string ids)
        {
            if (string.IsNullOrEmpty(ids)) return ids;
            long valor;
            return string.Join(",", ids.Split(',').Select(s => s.Trim()).Where(s => long.TryParse(s, out valor)));
        }

        public CaixaFechamentoResultadoRelatorio RelatorioFechamentoEstabelecimentoCaixa(CaixaFechamentoRelatorioFiltroViewModel filtros)
        {
            // The start is fixed at midnight of Inicio and the end at the last fraction of a
            // second of Fim, so BETWEEN covers both whole days whatever time the filter dates
            // carry.
            string DataInicio = filtros.Inicio.ToString("MM/dd/yyyy 00:00:00.000");
            string DataFim = filtros.Fim.ToString("MM/dd/yyyy 23:59:59.997");

            string InnerComplementar = "";
            // FiltroGroupOrder gathers every extra condition and is placed right after C.EmpresaID
            // in the WHERE clause, so each piece starts with AND.
            string FiltroGroupOrder = " AND C.EstabelecimentoID IN (" + SomenteIDsNumericos(filtros.EstabelecimentoIDs) + ")";

            // Periodo picks which Caixa timestamp drives both the date window and the day column:
            // Inicio uses the opening time, any other value uses Conclusao. InnerComplementar
            // carries that column name into SELECT, GROUP BY and ORDER BY.
            if (filtros.Periodo == (byte)Enumerador.Movimentacao.CaixaFechamentoPeriodo.Inicio)
            {
                FiltroGroupOrder += " AND C.Inicio BETWEEN '" + DataInicio + "' AND '" + DataFim + "'";
                InnerComplementar = "C.Inicio";
            }
            else
            {
                FiltroGroupOrder += " AND C.Conclusao BETWEEN '" + DataInicio + "' AND '" + DataFim + "'";
                InnerComplementar = "C.Conclusao";
            }

            // Register and user filters are added only when their lists are non-empty; the
            // establishment filter above is always applied.
            if (!String.IsNullOrEmpty(filtros.FrenteCaixaIDs))
            {
                FiltroGroupOrder += " AND C.FrenteCaixaID IN (" + SomenteIDsNumericos(filtros.FrenteCaixaIDs) + ")";
            }

            if (!String.IsNullOrEmpty(filtros.UsuarioIDs))
            {
                FiltroGroupOrder += " AND C.PessoaID IN ($" + SomenteIDsNumericos(filtros.UsuarioIDs) + ")";
            }

            // Placeholders: {0} is the company, {1} the extra conditions, {2} to {4} the chosen
            // timestamp column. Grouping is on the full timestamp, not its date, so one calendar
            // day can yield several rows for the same establishment and register; the loop below
            // merges them.
            string query = string.Format(@"SELECT
	                                    {2} Dia,
	                                    E.ID EstabelecimentoID,
	                                    E.Nome EstabelecimentoNome,
	                                    FC.Nome FrenteCaixaNome,
	                                    SUM(CV.ValorConclusao) Valor
                                    FROM
	                                    Movimentacao.CaixaValor CV
	                                    INNER JOIN Movimentacao.Caixa C ON CV.CaixaID = C.ID
	                                    INNER JOIN Movimentacao.FrenteCaixa FC ON C.FrenteCaixaID = FC.ID
	                                    INNER JOIN Estabelecimento E ON C.EstabelecimentoID = E.ID
                                    WHERE                           
                                        C.EmpresaID = {0}
                                        {1}
                                    GROUP BY
	                                    {3}, E.ID, E.Nome, FC.Nome
                                    ORDER BY
                                        {4}", filtros.EmpresaId, FiltroGroupOrder, InnerComplementar, InnerComplementar, InnerComplementar);

            List<CaixaFechamentoRelatorioRetornoFrenteCaixaViewModel> lista = context.Database.SqlQuery<CaixaFechamentoRelatorioRetornoFrenteCaixaViewModel>(query).ToList();
            var res = new CaixaFechamentoResultadoRelatorio();

            // Fills two structures at once: res.Dias, one entry per calendar day with per-register
            // sums, and res.FrenteCaixas, per-register sums for the whole period. Registers are
            // keyed by EstabelecimentoID plus FrenteCaixaNome. E.g. rows (day 1 09:00, store 1,
            // "A", 50), (day 1 17:00, store 1, "A", 30), (day 2, store 1, "B", 20) give day 1
            // {A=80}, day 2 {B=20} and overall {A=80, B=20}.
            foreach (var item in lista)
            {
                var dia = res.Dias.FirstOrDefault(f => f.Dia.Date == item.Dia.Date);
                if (dia == null) dia = new CaixaFechamentoRelatorioRetornoDiaViewModel();
                // A freshly created entry still has Dia at DateTime.MinValue; that marks it to be
                // filled and added to the list exactly once.
                if (dia.Dia == DateTime.MinValue)
                {
                    dia.Dia = item.Dia;
                    res.Dias.Add(dia);
                }

                var frentecaixageral = res.FrenteCaixas.FirstOrDefault(f => f.EstabelecimentoID == item.EstabelecimentoID && f.FrenteCaixaNome == item.FrenteCaixaNome);
                if (frentecaixageral == null) frentecaixageral = (new CaixaFechamentoRelatorioRetornoFrenteCaixaViewModel());
                frentecaixageral.Valor += item.Valor;
                // Same create-once pattern; the overall entry keeps the Dia of the first row that
                // created it.
                if (frentecaixageral.Dia == DateTime.MinValue)
                {
                    frentecaixageral.Dia = item.Dia;
                    frentecaixageral.EstabelecimentoID = item.EstabelecimentoID;
                    frentecaixageral.EstabelecimentoNome = item.EstabelecimentoNome;
                    frentecaixageral.FrenteCaixaNome = item.FrenteCaixaNome;
                    res.FrenteCaixas.Add(frentecaixageral);
                }

                var frentecaixa = dia.FrenteCaixas.FirstOrDefault(f => f.EstabelecimentoID == item.EstabelecimentoID && f.FrenteCaixaNome == item.FrenteCaixaNome);
                if (frentecaixa == null) frentecaixa = (new CaixaFechamentoRelatorioRetornoFrenteCaixaViewModel());
                frentecaixa.Valor += item.Valor;
                if (frentecaixa.Dia == DateTime.MinValue)
                {
                    frentecaixa.Dia = item.Dia;
                    frentecaixa.EstabelecimentoID = item.EstabelecimentoID;
                    frentecaixa.EstabelecimentoNome = item.EstabelecimentoNome;
                    frentecaixa.FrenteCaixaNome = item.FrenteCaixaNome;
                    dia.FrenteCaixas.Add(frentecaixa);
                }

            }

            // Pads each day with one entry for every register in the overall list; missing ones
            // are added with no value accumulated. In the example, day 1 gains "B" and day 2 gains
            // "A", so every day lists the same registers.
            foreach (var item in res.FrenteCaixas)
            {
                foreach (var diares in res.Dias)
                {
                    var frenteCaixaRes = diares.FrenteCaixas.FirstOrDefault(f => f.EstabelecimentoID == item.EstabelecimentoID && f.FrenteCaixaNome == item.FrenteCaixaNome);
                    if (frenteCaixaRes == null)
                    {
                        frenteCaixaRes = new CaixaFechamentoRelatorioRetornoFrenteCaixaViewModel();
                        // The padding entry copies Dia from the overall entry, not from the day it
                        // is added to.
                        frenteCaixaRes.Dia = item.Dia;
                        frenteCaixaRes.EstabelecimentoID = item.EstabelecimentoID;
                        frenteCaixaRes.EstabelecimentoNome = item.EstabelecimentoNome;
                        frenteCaixaRes.FrenteCaixaNome = item.FrenteCaixaNome;
                        diares.FrenteCaixas.Add(frenteCaixaRes);
                    }
                }
            }

            // Sorting each day by establishment name then register name, the same keys used for
            // res.FrenteCaixas below, keeps per-day entries in the same order as the overall list.
            for (int i = 0; i < res.Dias.Count(); ++i)
            {
                res.Dias[i].FrenteCaixas = res.Dias[i].FrenteCaixas.OrderBy(o => o.EstabelecimentoNome).ThenBy(o => o.FrenteCaixaNome).ToList();
            }

            // Days whose TotalFrenteCaixa is not above zero are dropped, and the remaining days
            // are ordered by date.
            res.Dias = res.Dias.Where(w => w.TotalFrenteCaixa > 0).OrderBy(o => o.Dia).ToList();
            res.FrenteCaixas = res.FrenteCaixas.OrderBy(o => o.EstabelecimentoNome).ThenBy(o => o.FrenteCaixaNome).ToList();

            return res;
        }
        /// <summary>
        /// Same pipeline as RelatorioFechamentoEstabelecimentoCaixa, but it sums Movimento.Total
        /// per modality instead of CaixaValor.ValorConclusao per register, and fills
        /// res.Modalidades instead of res.FrenteCaixas.
        /// </summary>
        public CaixaFechamentoResultadoRelatorio RelatorioFechamentoEstabelecimentoModalidade(CaixaFechamentoRelatorioFiltroViewModel filtros)
        {
            string DataInicio = filtros.Inicio.ToString("MM/dd/yyyy 00:00:00.000");
            string DataFim = filtros.Fim.ToString("MM/dd/yyyy 23:59:59.997");


            string InnerComplementar = "";
            // This filter assembly repeats the one above; the two methods have to be changed
            // together to keep both reports on the same selection.
            string FiltroGroupOrder = " AND C.EstabelecimentoID IN (" + SomenteIDsNumericos(filtros.EstabelecimentoIDs) + ")";

            if (filtros.Periodo == (byte)Enumerador.Movimentacao.CaixaFechamentoPeriodo.Inicio)
            {
                FiltroGroupOrder += " AND C.Inicio BETWEEN '" + DataInicio + "' AND '" + DataFim + "'";
                InnerComplementar = "C.Inicio";
            }
            else
            {
                FiltroGroupOrder += " AND C.Conclusao BETWEEN '" + DataInicio + "' AND '" + DataFim + "'";
                InnerComplementar = "C.Conclusao";
            }

            if (!String.IsNullOrEmpty(filtros.FrenteCaixaIDs))
            {
                FiltroGroupOrder += " AND C.FrenteCaixaID IN (" + SomenteIDsNumericos(filtros.FrenteCaixaIDs) + ")";
            }

            if (!String.IsNullOrEmpty(filtros.UsuarioIDs))
            {
                FiltroGroupOrder += " AND C.PessoaID IN ($" + SomenteIDsNumericos(filtros.UsuarioIDs) + ")";
            }

            // Only Movimento rows with Situacao = 1 are summed. Grouping again uses the raw
            // timestamp, so one day may arrive as several rows per establishment and modality.
            string query = string.Format(@"SELECT
	                                    {2} Dia,
	                                    E.ID EstabelecimentoID,
	                                    E.Nome EstabelecimentoNome,
	                                    M.Modalidade,
	                                    SUM(M.Total) Valor
                                    FROM
	                                    Movimentacao.Movimento M
		                                INNER JOIN Movimentacao.Caixa C ON M.CaixaID = C.ID
		                                INNER JOIN Estabelecimento E ON C.EstabelecimentoID = E.ID
                                    WHERE                           
                                        C.EmpresaID = {0}
                                        {1}
                                        AND M.Situacao = 1
                                    GROUP BY
	                                    {3}, E.ID, E.Nome, M.Modalidade
                                    ORDER BY
                                        {4}", filtros.EmpresaId, FiltroGroupOrder, InnerComplementar, InnerComplementar, InnerComplementar);

            List<CaixaFechamentoRelatorioRetornoModalidadeViewModel> lista = context.Database.SqlQuery<CaixaFechamentoRelatorioRetornoModalidadeViewModel>(query).ToList();
            var res = new CaixaFechamentoResultadoRelatorio();

            // Modalities are keyed by EstabelecimentoID plus Modalidade, so the same modality in
            // two establishments stays separate in both the daily and the overall lists.
            foreach (var item in lista)
            {
                var dia = res.Dias.FirstOrDefault(f => f.Dia.Date == item.Dia.Date);
                if (dia == null) dia = new CaixaFechamentoRelatorioRetornoDiaViewModel();
                if (dia.Dia == DateTime.MinValue)
                {
                    dia.Dia = item.Dia;
                    res.Dias.Add(dia);
                }

                var modalidadegeral = res.Modalidades.FirstOrDefault(f => f.EstabelecimentoID == item.EstabelecimentoID && f.Modalidade == item.Modalidade);
                if (modalidadegeral == null) modalidadegeral = (new CaixaFechamentoRelatorioRetornoModalidadeViewModel());
                modalidadegeral.Valor += item.Valor;
                // A new overall entry is detected by its unset Dia, filled from the current row
                // and added once; later rows for the same key only add to Valor.
                if (modalidadegeral.Dia == DateTime.MinValue)
                {
                    modalidadegeral.Dia = item.Dia;
                    modalidadegeral.EstabelecimentoID = item.EstabelecimentoID;
                    modalidadegeral.EstabelecimentoNome = item.EstabelecimentoNome;
                    modalidadegeral.Modalidade = item.Modalidade;
                    res.Modalidades.Add(modalidadegeral);
                }

                var modalidade = dia.Modalidades.FirstOrDefault(f => f.EstabelecimentoID == item.EstabelecimentoID && f.Modalidade == item.Modalidade);
                if (modalidade == null) modalidade = (new CaixaFechamentoRelatorioRetornoModalidadeViewModel());
                modalidade.Valor += item.Valor;
                if (modalidade.Dia == DateTime.MinValue)
                {
                    modalidade.Dia = item.Dia;
                    modalidade.EstabelecimentoID = item.EstabelecimentoID;
                    modalidade.EstabelecimentoNome = item.EstabelecimentoNome;
                    modalidade.Modalidade = item.Modalidade;
                    dia.Modalidades.Add(modalidade);
                }               
            }

            // Pads every day with an entry for each establishment and modality pair from the
            // overall list, so each day covers the same pairs even where it had no movements.
            foreach (var item in res.Modalidades)
            {
                foreach (var diares in res.Dias)
                {
                    var modalidadeRes = diares.Modalidades.FirstOrDefault(f => f.EstabelecimentoID == item.EstabelecimentoID && f.Modalidade == item.Modalidade);
                    if (modalidadeRes == null)
                    {
                        modalidadeRes = new CaixaFechamentoRelatorioRetornoModalidadeViewModel();
                        modalidadeRes.Dia = item.Dia;
                        modalidadeRes.EstabelecimentoID = item.EstabelecimentoID;
                        modalidadeRes.EstabelecimentoNome = item.EstabelecimentoNome;
                        modalidadeRes.Modalidade = item.Modalidade;
                        diares.Modalidades.Add(modalidadeRes);
                    }
                }
            }

            // Per-day entries are sorted by establishment name then modality, matching the
            // ordering applied to res.Modalidades below.
            for (int i = 0; i < res.Dias.Count(); ++i)
            {
                res.Dias[i].Modalidades = res.Dias[i].Modalidades.OrderBy(o => o.EstabelecimentoNome).ThenBy(o => o.Modalidade).ToList();
            }
            
            // Days whose TotalModalidade is not above zero are removed before the list is ordered
            // by date.
            res.Dias = res.Dias.Where(w => w.TotalModalidade > 0).OrderBy(o => o.Dia).ToList();
            res.Modalidades = res.Modalidades.OrderBy(o => o.EstabelecimentoNome).ThenBy(o => o.Modalidade).ToList();

            return res;
        }
    }
}
