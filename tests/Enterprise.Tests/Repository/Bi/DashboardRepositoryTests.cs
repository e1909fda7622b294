/*
 * Exercises DashboardRepository's template catalogue and DashboardTabItemRepository's SQL and date
 * formatting. The templates are built under pt-BR and checked for matching types, known period
 * types and result rows that no two results share. The SQL fragment builders are compared against
 * exact strings.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using Enumerador.Bi;
using Enumerador.Componente;
using Models;
using Models.Bi;
using Repository.Bi;
using Xunit;

namespace Enterprise.Tests.Repository.Bi
{
    public class DashboardRepositoryTests
    {
        // The template catalogue and the SQL pieces are built in memory; nothing reaches the database.
        private static EntitiesContext Contexto()
        {
            // Passing false means the context does not dispose the connection.
            return new EntitiesContext(new SqlConnection(), false);
        }

        [Fact]
        public void Modelo_do_catalogo_abre_um_item_do_mesmo_tipo_com_periodos_conhecidos()
        {
            var repositorio = new DashboardRepository(Contexto());
            var modelos = repositorio.GetModelos();
            var nomes = modelos.Select(m => m.Nome).ToList();
            // The catalogue must come back sorted by name.
            Assert.Equal(nomes.OrderBy(n => n).ToList(), nomes);

            // The templates write their fixed goals as Brazilian numbers ("1.000.000,00").
            var cultura = Thread.CurrentThread.CurrentCulture;
            // Switched before the try and restored in finally, so a failing assertion does not
            // leave pt-BR on the thread for other tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                foreach (var modelo in modelos)
                {
                    var item = repositorio.GetModeloMovimentacao(modelo.GUID);
                    if (item == null)
                        continue; // offered in the catalogue without a template: GetModeloMovimentacao gives null

                    // The built item must have the same Tipo as its catalogue entry.
                    Assert.Equal(modelo.Tipo, item.Tipo);
                    // Each filter with a dynamic period must name a DataTipo value that the enum
                    // defines.
                    Assert.All(item.DashboardTabItemFiltro.Where(f => f.PeriodoEscolhido == (byte)DataEscolhido.Dinamico),
                        f => Assert.True(Enum.IsDefined(typeof(DataTipo), (int)f.PeriodoTipo)));
                }
                Assert.Null(repositorio.GetModeloMovimentacao(Guid.Empty));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultura;
            }
        }

        // A template as the till builds it, under pt-BR: the templates write their fixed goals as Brazilian numbers.
        private static DashboardTabItem Modelo(string guid)
        {
            var cultura = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            try { return new DashboardRepository(Contexto()).GetModeloMovimentacao(Guid.Parse(guid)); }
            finally { Thread.CurrentThread.CurrentCulture = cultura; }
        }

        [Fact]
        public void Tabela_dos_mais_vendidos_no_ifood_le_o_resultado_dos_seus_campos()
        {
            // The least sold table shows the same columns (code, name, MI.ValorTotal) with the same period filter.
            var menosVendidos = Modelo("481DAC31-4175-4363-BF38-46D7B2744E36");
            var ifood = Modelo("9CAC08F9-67B4-4213-894E-3AB2F0E78083");

            // The field GUID sequences must match in order, and both tables must read the same
            // result.
            Assert.Equal(menosVendidos.DashboardTabItemCampo.Select(c => c.DashboardResultadoCampoGUID), ifood.DashboardTabItemCampo.Select(c => c.DashboardResultadoCampoGUID));
            Assert.Equal(menosVendidos.DashboardResultadoGUID, ifood.DashboardResultadoGUID);
        }

        [Fact]
        public void Vendas_por_caixa_filtra_a_situacao_na_linha_de_situacao_e_nao_na_de_periodo()
        {
            // The cancelled encomendas card filters its sale status next to the same period row.
            var situacao = Modelo("724C7489-A21B-4CE3-BF3A-C3B8EA995181").DashboardTabItemFiltro.Single(f => f.Texto == "Cancelada,").DashboardResultadoFiltroGUID;
            var caixa = Modelo("A9C20C27-460C-4BD8-82FC-3CE4B81795B0");

            // The caixa card's Encerrada, filter must point at that same status row, not at the
            // period row.
            Assert.Equal(situacao, caixa.DashboardTabItemFiltro.Single(f => f.Texto == "Encerrada,").DashboardResultadoFiltroGUID);
        }

        [Fact]
        public void Cada_filtro_ou_campo_dos_modelos_pertence_a_um_so_resultado()
        {
            // A filter or field row belongs to one result; an item built over another result would read it in the wrong query.
            var usos = new DashboardRepository(Contexto()).GetModelos().Select(m => Modelo(m.GUID.ToString())).Where(i => i != null)
                .SelectMany(i => i.DashboardTabItemFiltro.Select(f => f.DashboardResultadoFiltroGUID)
                    .Concat(i.DashboardTabItemCampo.Select(c => c.DashboardResultadoCampoGUID))
                    .Concat(i.DashboardTabItemModelo.SelectMany(m => m.DashboardTabItemCalculo.Select(c => c.DashboardResultadoCampoGUID).Concat(new[] { m.DashboardResultadoCampoGUID })))
                    .Where(g => !string.IsNullOrEmpty(g))
                    .Select(g => new { Linha = g, Resultado = i.DashboardResultadoGUID }));

            // Any row GUID seen under two or more results is listed, so a failure names the shared
            // rows.
            Assert.Empty(usos.GroupBy(u => u.Linha).Where(g => g.Select(u => u.Resultado).Distinct().Count() > 1).Select(g => g.Key));
        }

        [Fact]
        public void Modelos_desse_mes_leem_o_mes_atual()
        {
            // Selects the templates whose catalogue name ends with nesse mês.
            var doMes = new DashboardRepository(Contexto()).GetModelos().Where(m => m.Nome.EndsWith("nesse mês")).Select(m => Modelo(m.GUID.ToString())).ToList();

            Assert.Contains(doMes, i => i.Titulo == "Vendas por caixa nesse mês");
            // The first dynamic-period filter of each must use MesAtual.
            Assert.All(doMes, i => Assert.Equal((byte)DataTipo.MesAtual, i.DashboardTabItemFiltro.First(f => f.PeriodoEscolhido == (byte)DataEscolhido.Dinamico).PeriodoTipo));
        }

        [Fact]
        public void Agregacao_monta_a_expressao_sql_com_apelido_e_conversao_para_decimal()
        {
            var repositorio = new DashboardTabItemRepository(Contexto());

            // Soma wraps the expression in COALESCE(SUM(...),0) so that an empty group sums to 0,
            // and the alias comes out as AS Total.
            Assert.Equal("COALESCE(SUM(M.Total),0)  AS Total", repositorio.GetAgregacaoValor((byte)TipoCampoAgrupar.Soma, "M.Total"));
            // An average over an Inteiro field is cast to DECIMAL(36,2) and takes the alias passed
            // in.
            Assert.Equal("CAST(AVG(M.Quantidade)AS DECIMAL(36,2))  AS Qtde", repositorio.GetAgregacaoValor((byte)TipoCampoAgrupar.Media, "M.Quantidade", true, " AS Qtde", (byte)TipoDadosCampo.Inteiro));
            // Passing false leaves out the alias but keeps a trailing space.
            Assert.Equal("COUNT(M.ID) ", repositorio.GetAgregacaoValor((byte)TipoCampoAgrupar.Contar, "M.ID", false));
            // Hora returns the expression unchanged.
            Assert.Equal("M.Total", repositorio.GetAgregacaoValor((byte)TipoCampoAgrupar.Hora, "M.Total"));
        }

        [Fact]
        public void Datas_agrupadas_e_formatadas_pelo_tipo()
        {
            var repositorio = new DashboardTabItemRepository(Contexto());
            var data = new DateTime(2024, 3, 9, 14, 5, 0);

            // MesAno groups by the text that FORMAT gives with MM/yyyy.
            Assert.Equal("CONVERT(VARCHAR, FORMAT(M.Emissao, 'MM/yyyy'), 103)  AS Emissao", repositorio.GetAgregacaoData((byte)TipoCampoAgrupar.MesAno, "M.Emissao"));
            Assert.Equal("CONVERT(VARCHAR, DATENAME(dw,M.Emissao) , 103) ", repositorio.GetAgregacaoData((byte)DataAgrupar.DiaSemana, "M.Emissao", false));
            // 9 March 2024 formats as 2024 for the year and 03/2024 for month and year; month 3 is
            // named Março.
            Assert.Equal("2024", repositorio.GetDataFormato(data, (byte)FormatacaoCampo.CampoAno));
            Assert.Equal("03/2024", repositorio.GetDataFormato(data, (byte)FormatacaoCampo.MesAno));
            Assert.Equal("Março", repositorio.GetDataFormatoMes(3));
        }
    }
}
