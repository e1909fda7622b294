/*
 * Builds the cash-closing report by payment method, with totals per day and per method over a date
 * window for the chosen establishments. The method assembles a SQL query whose list filters are
 * bound as parameters through ParametrosLista, and it groups by establishment, payment method and
 * a timestamp column. It then merges the rows in memory by calendar date. Every day is padded with
 * zero entries so that it lists every payment method, and days and methods are sorted by date and
 * by name.
 */
using Enumerador;
using Models.Financeiro;
using Models.Movimentacao;
using Repository.Financeiro;
using ServicoViewModel;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ViewModels.Financeiro;
using ViewModels.Movimentacao;

namespace Repository.Movimentacao
{
    public partial class CaixaRepository : GenericRepository<Caixa>
    {
        public CaixaFechamentoResultadoRelatorio RelatorioFechamentoEstabelecimentoCaixaFormaPagamento(CaixaFechamentoRelatorioFiltroViewModel filtros)
        {
            // Both bounds span whole days. The end uses .997 because SQL Server datetime stores
            // milliseconds in steps of about 3 ms, so .999 would round up to the next midnight.
            var inicio = filtros.Inicio.ToString("MM/dd/yyyy 00:00:00.000");
            var fim = filtros.Fim.ToString("MM/dd/yyyy 23:59:59.997");

            var sql = "";
            var where = "";
            var dia = "";
            // Shared by every ParametrosLista call, so each call numbers its names from the
            // current count and the names stay unique across the filters.
            var parametros = new List<object>();

            where = $" AND C.EstabelecimentoID IN ({ParametrosLista(filtros.EstabelecimentoIDs, "e", parametros)})";

            // Periodo 0 filters on the opening time and any other value on the conclusion time.
            // The same column becomes Dia, so the report is bucketed by the column it was filtered
            // on.
            if (filtros.Periodo == 0)
            {
                where += $" AND C.Inicio BETWEEN '{inicio}' AND '{fim}'";
                dia = "C.Inicio";
            }
            else
            {
                where += $" AND C.Conclusao BETWEEN '{inicio}' AND '{fim}'";
                dia = "C.Conclusao";
            }

            if (!string.IsNullOrEmpty(filtros.FrenteCaixaIDs))
                where += $" AND C.FrenteCaixaID IN ({ParametrosLista(filtros.FrenteCaixaIDs, "f", parametros)})";

            if (!string.IsNullOrEmpty(filtros.UsuarioIDs))
                where += $" AND C.PessoaID IN ({ParametrosLista(filtros.UsuarioIDs, "u", parametros)})";


            // SQL groups by the full timestamp and not the date, so one calendar day can come back
            // as several rows. The loop below merges them by Dia.Date.
            sql = $@"SELECT
	                                    {dia} Dia,
	                                    E.ID EstabelecimentoID,
	                                    E.Nome EstabelecimentoNome,
	                                    FP.ID FormaPagamentoID,
	                                    FP.Nome FormaPagamentoNome,
	                                    SUM(CV.ValorConclusao) Valor
                                    FROM
	                                    Movimentacao.CaixaValor CV
	                                    INNER JOIN Movimentacao.Caixa C ON CV.CaixaID = C.ID
	                                    INNER JOIN Financeiro.FormaPagamento FP ON CV.FormaPagamentoID = FP.ID
	                                    INNER JOIN Estabelecimento E ON C.EstabelecimentoID = E.ID
                                    WHERE                           
                                        C.EmpresaID = {filtros.EmpresaId}
                                        {where}
                                        AND CV.ValorConclusao > 0
                                    GROUP BY
	                                    {dia}, E.ID, E.Nome, FP.ID , FP.Nome
                                    ORDER BY
                                        {dia}";

            var retorno = context.Database.SqlQuery<CaixaFechamentoRelatorioRetornoFormaPagamentoViewModel>(sql, parametros.ToArray()).ToList();
            var retornoFinal = new CaixaFechamentoResultadoRelatorio();

            foreach (var item in retorno)
            {
                // A day line counts as new while its Dia is still DateTime.MinValue, and it is
                // added to Dias only at the end of the iteration.
                var linhaDia = retornoFinal.Dias.FirstOrDefault(f => f.Dia.Date == item.Dia.Date);
                if (linhaDia == null)
                    linhaDia = new CaixaFechamentoRelatorioRetornoDiaViewModel();

                var formaPagamentoLinha = retornoFinal.FormaPagamentos.FirstOrDefault(f => f.FormaPagamentoID == item.FormaPagamentoID);
                if (formaPagamentoLinha == null)
                    formaPagamentoLinha = new CaixaFechamentoRelatorioRetornoFormaPagamentoViewModel();

                // Day entries are keyed by payment method only. Rows from different establishments
                // for the same method add into one entry, which keeps the establishment fields of
                // its first row.
                var formaPagamentoDiaLinhaa = linhaDia.FormaPagamentos.FirstOrDefault(f => f.FormaPagamentoID == item.FormaPagamentoID);
                if (formaPagamentoDiaLinhaa == null)
                    formaPagamentoDiaLinhaa = new CaixaFechamentoRelatorioRetornoFormaPagamentoViewModel();

                formaPagamentoDiaLinhaa.Valor += item.Valor;

                // A MinValue Dia marks an entry just created in this iteration. It is filled once
                // and added, and later rows only add to Valor.
                if (formaPagamentoDiaLinhaa.Dia == DateTime.MinValue)
                {
                    formaPagamentoDiaLinhaa.Dia = item.Dia;
                    formaPagamentoDiaLinhaa.FormaPagamentoID = item.FormaPagamentoID;
                    formaPagamentoDiaLinhaa.FormaPagamentoNome = item.FormaPagamentoNome;
                    formaPagamentoDiaLinhaa.EstabelecimentoID = item.EstabelecimentoID;
                    formaPagamentoDiaLinhaa.EstabelecimentoNome = item.EstabelecimentoNome;
                    linhaDia.FormaPagamentos.Add(formaPagamentoDiaLinhaa);
                }
                
                // Grand total per method across all days and establishments. Its Dia is the date
                // of the first row seen for that method.
                formaPagamentoLinha.Valor += item.Valor;

                if(formaPagamentoLinha.Dia == DateTime.MinValue)
                {
                    formaPagamentoLinha.Dia = item.Dia;
                    formaPagamentoLinha.FormaPagamentoID = item.FormaPagamentoID;
                    formaPagamentoLinha.FormaPagamentoNome = item.FormaPagamentoNome;
                    formaPagamentoLinha.EstabelecimentoID = item.EstabelecimentoID;
                    formaPagamentoLinha.EstabelecimentoNome = item.EstabelecimentoNome;
                    retornoFinal.FormaPagamentos.Add(formaPagamentoLinha);
                }

                if (linhaDia.Dia == DateTime.MinValue)
                {
                    linhaDia.Dia = item.Dia;
                    retornoFinal.Dias.Add(linhaDia);
                }
            }

            // Pads each day with a zero-valued entry for every method that occurs on any day, so
            // all days list the same set of methods. A padded entry takes its Dia from the
            // method's total, not from the day.
            foreach (var item in retornoFinal.FormaPagamentos)
            {
                foreach (var dia1 in retornoFinal.Dias)
                {
                    var total = dia1.FormaPagamentos.FirstOrDefault(f => f.FormaPagamentoID == item.FormaPagamentoID);
                    if(total == null)
                    {
                        total = new CaixaFechamentoRelatorioRetornoFormaPagamentoViewModel();
                        total.Dia = item.Dia;
                        total.EstabelecimentoID = item.EstabelecimentoID;
                        total.EstabelecimentoNome = item.EstabelecimentoNome;
                        total.FormaPagamentoID = item.FormaPagamentoID;
                        total.FormaPagamentoNome = item.FormaPagamentoNome;
                        dia1.FormaPagamentos.Add(total);
                    }
                }
            }

            for (var i = 0; i < retornoFinal.Dias.Count(); i++)
            {
                // Sorting by name after padding gives every day the same method order, matching
                // the sorted FormaPagamentos list.
                retornoFinal.Dias[i].FormaPagamentos = retornoFinal.Dias[i].FormaPagamentos.OrderBy(o => o.FormaPagamentoNome).ToList();
            }

            // Drops days whose TotalFormaPagamento is not above zero, then sorts the rest by date.
            retornoFinal.Dias = retornoFinal.Dias.Where(w => w.TotalFormaPagamento > 0).OrderBy(o => o.Dia).ToList();
            retornoFinal.FormaPagamentos = retornoFinal.FormaPagamentos.OrderBy(o => o.FormaPagamentoNome).ToList();

            return retornoFinal;
        }

        private static string ParametrosLista(string ids, string prefixo, List<object> parametros)
        {
            var nomes = new List<string>();
            // A null id string, or one with only commas, gives an empty placeholder list.
            foreach (var id in (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var nome = "@" + prefixo + parametros.Count;
                // Each id is trimmed and bound as a string value, not parsed as a number.
                parametros.Add(new SqlParameter(nome, id.Trim()));
                nomes.Add(nome);
            }
            return string.Join(", ", nomes);
        }
    }
}
