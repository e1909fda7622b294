/*
 * Tests DashboardTabItemRepository against the shared test database. Salvar refuses an item of
 * another company, and refuses charts missing their argument or category field. GetObjeto only
 * sorts a table by a field of its own result, and GetFormatacao keeps a pivot's raw decimal in the
 * row.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text;
using Enterprise.Tests.TillDatabase;
using Enumerador.Bi;
using Models;
using Models.Bi;
using Models.dbo;
using Models.Seguranca;
using Repository.Bi;
using Xunit;

namespace Enterprise.Tests.Repository.Bi
{
    [Collection("TillDatabase")]
    public class DashboardTabItemRepositoryTests
    {
        public DashboardTabItemRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Salvar_nao_altera_o_item_de_outra_empresa()
        {
            long itemId;
            using (var ctx = new EntitiesContext())
            {
                // The item hangs off a tab, dashboard and BI menu owned by outra, while the user
                // below belongs to empresa.
                var empresa = ctx.Empresa.Add(new Empresa { Nome = "Loja Painel" });
                var outra = ctx.Empresa.Add(new Empresa { Nome = "Loja Painel Outra" });
                var aba = new DashboardTab { Titulo = "Aba", Dashboard = new Dashboard { MenuBi = new MenuBi { Titulo = "Painel", Empresa = outra } } };
                var item = ctx.DashboardTabItem.Add(new DashboardTabItem { DashboardTab = aba, Titulo = "Texto da outra", Tipo = 7 });
                ctx.SaveChanges();
                itemId = item.ID;

                // Salvar must throw with Resultado não encontrado for the other company's item.
                Assert.Contains("Resultado não encontrado", Assert.Throws<Exception>(() => new DashboardTabItemRepository(ctx).Salvar(new DashboardTabItem { ID = item.ID, DashboardTabID = aba.ID, Titulo = "Texto novo", Tipo = 7 }, new Usuario { Id = null, EmpresaID = empresa.ID })).Message);
            }
            // A new context reads the stored row, so any update made by Salvar would show here.
            using (var ctx = new EntitiesContext())
                Assert.Equal("Texto da outra", ctx.DashboardTabItem.Find(itemId).Titulo);
        }

        [Fact]
        public void Grafico_sem_argumento_pede_o_campo_argumento()
        {
            // A chart with only a value model and no argument model.
            var grafico = new DashboardTabItem { Tipo = (byte)ResultadoTipo.Grafico, DashboardGraficoID = 401, DashboardResultadoID = 1 };
            grafico.DashboardTabItemModelo.Add(new DashboardTabItemModelo { Tipo = (byte)DashboardTabItemModeloTipo.Valor, DashboardResultadoCampoID = 1 });

            using (var ctx = new EntitiesContext())
                Assert.Contains("Campo Argumento Obrigatório", Assert.Throws<Exception>(() => new DashboardTabItemRepository(ctx).Salvar(grafico, new Usuario())).Message);
        }

        [Fact]
        public void Grafico_de_categorias_sem_campo_de_categoria_pede_o_campo()
        {
            // Value and argument are set, but the category model names no result field.
            var grafico = new DashboardTabItem { Tipo = (byte)ResultadoTipo.Grafico, DashboardGraficoID = 1, DashboardResultadoID = 1 };
            grafico.DashboardTabItemModelo.Add(new DashboardTabItemModelo { Tipo = (byte)DashboardTabItemModeloTipo.Valor, DashboardResultadoCampoID = 1 });
            grafico.DashboardTabItemModelo.Add(new DashboardTabItemModelo { Tipo = (byte)DashboardTabItemModeloTipo.Argumento, DashboardResultadoCampoID = 2 });
            grafico.DashboardTabItemModelo.Add(new DashboardTabItemModelo { Tipo = (byte)DashboardTabItemModeloTipo.Categoria });

            using (var ctx = new EntitiesContext())
                Assert.Contains("Campo Categoria Obrigatório", Assert.Throws<Exception>(() => new DashboardTabItemRepository(ctx).Salvar(grafico, new Usuario())).Message);
        }

        [Fact]
        public void Tabela_ordena_so_por_um_campo_do_resultado()
        {
            using (var ctx = new EntitiesContext())
            {
                // A table over a custom select with one field.
                var campo = new DashboardResultadoCampo { Nome = "x.nome", NomeExibir = "Nome", EstaNoSelect = true };
                var resultado = new DashboardResultado
                {
                    Modulo = ctx.Modulo.Find(Modulo.Financeiro) ?? new Modulo { ID = Modulo.Financeiro, Nome = "Financeiro" },
                    Tipo = (byte)DashboardResultadoTipo.SelectPersonalizado,
                    // Not Texto, Inteiro, Decimal or Data: for those GetObjeto gives the row type a property
                    // with no name, which Reflection.Emit refuses, and it stops before any SQL.
                    Retorno = (byte)TipoDadosCampo.InteiroPequeno,
                    SQL = "SELECT SQL_SELECT FROM (SELECT 'B' AS nome UNION ALL SELECT 'A') x",
                };
                resultado.DashboardResultadoCampo.Add(campo);
                var empresa = new Empresa { Nome = "Loja Painel Ordenado" };
                // The item is tied to a company only through its tab, dashboard and menu, whose
                // empresa the reading user shares.
                var item = new DashboardTabItem
                {
                    DashboardTab = new DashboardTab { Dashboard = new Dashboard { MenuBi = new MenuBi { Empresa = empresa } } },
                    DashboardResultado = resultado,
                    Tipo = (byte)ResultadoTipo.Tabela,
                    OrdernacaoDecrescente = true,
                };
                // The table's only column is the result field, shown first.
                item.DashboardTabItemCampo.Add(new DashboardTabItemCampo { DashboardResultadoCampo = campo, NomeExibir = "Nome", Sequencia = 1 });
                ctx.DashboardTabItem.Add(item);

                // The SQL the grid sends with the item sorted by that field. (Reading its rows then stops
                // here: PostgreSQL's connection runs one command at a time, and the rows load more data.)
                string Sql(string campoOrdenacao)
                {
                    // Each call saves the new sort field, then builds the item through a second
                    // context whose Database.Log collects every SQL text it sends.
                    item.CampoOrdenacao = campoOrdenacao;
                    // The first save inserts the whole graph, which gives item.ID its value.
                    ctx.SaveChanges();
                    using (var leitura = new EntitiesContext())
                    {
                        var sql = new StringBuilder();
                        leitura.Database.Log = s => sql.Append(s);
                        // The return value is not checked; only the logged SQL matters.
                        new DashboardTabItemRepository(leitura).GetObjeto(item.ID, new Usuario { EmpresaID = empresa.ID });
                        return sql.ToString();
                    }
                }

                // A field of the result is sorted descending because OrdernacaoDecrescente is set.
                Assert.Contains("ORDER BY x.nome DESC", Sql("x.nome"));
                // x.outro is not a field of the result, so it must not reach the SQL at all.
                Assert.DoesNotContain("x.outro", Sql("x.outro"));
            }
        }

        [Fact]
        public void Pivot_com_campo_decimal_guarda_o_valor_sem_formatacao_na_propria_linha()
        {
            // A decimal field named x.valor; the row object exposes it as x_valor.
            var campo = new DashboardTabItemCampo { DashboardResultadoCampo = new DashboardResultadoCampo { Nome = "x.valor", Tipo = (byte)TipoDadosCampo.Decimal } };
            IDictionary<string, object> linha = new ExpandoObject();
            using (var ctx = new EntitiesContext())
                new DashboardTabItemRepository(ctx).GetFormatacao(campo, new { x_valor = 12.5m }, new DashboardTabItem { Tipo = (byte)ResultadoTipo.Pivot }, linha);

            // The raw 12.5, not formatted text, sits under x_valorSemFormatacao.
            Assert.Equal(12.5m, linha["x_valorSemFormatacao"]);
        }
    }
}
