/*
 * Tests the projection math of MetaProjecaoRepository on in-memory plans and sales. Plano attaches
 * a planned value for a store and date to a MetaProjecao, and Venda builds a sales row whose Total
 * and TotalVenda both equal the given amount. The tests feed these to
 * CalculaEstabelecimentoModalidadeDias and CalculaEstabelecimentoCompetencia and check the
 * projected or realized figures per store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using Models.dbo;
using Repository.Delivery;
using ViewModels.dbo;
using Xunit;

namespace Enterprise.Tests.Repository.Delivery
{
    public class MetaProjecaoRepositoryTests
    {
        static MetaProjecaoRepository Repositorio()
        {
            // Each test gets a fresh repository; the calculation methods under test receive their
            // plans and sales as arguments.
            return new MetaProjecaoRepository(new EntitiesContext("Host=sem-banco"));
        }

        static MetaProjecaoItem Plano(MetaProjecao meta, string loja, DateTime data, decimal valor)
        {
            var item = new MetaProjecaoItem { MetaProjecao = meta, Estabelecimento = new Estabelecimento { Nome = loja }, Data = data, Valor = valor };
            // The item is also added to the meta's own collection, so the competencia test can
            // pass only the meta and still have its items reach the method.
            meta.MetaProjecaoItem.Add(item);
            return item;
        }

        static MetaProjecaoRetornoViewModel Venda(string loja, DateTime data, decimal total)
        {
            return new MetaProjecaoRetornoViewModel { Nome = loja, Data = data, Total = total, TotalVenda = total };
        }

        [Fact]
        public void Dias_por_loja_projeta_cada_loja_pelas_proprias_vendas_anteriores_e_aceita_plano_zero()
        {
            var meta = new MetaProjecao { SubGrupo = 0, Detalhe = (byte)global::Enumerador.dbo.MetaProjecaoDetalhar.Dias };
            var dia1 = new DateTime(2024, 3, 1);
            var dia2 = new DateTime(2024, 3, 2);
            // Store A is planned at zero on both days; the test name requires this to be accepted.
            var planos = new List<MetaProjecaoItem> { Plano(meta, "A", dia1, 0), Plano(meta, "B", dia1, 100), Plano(meta, "A", dia2, 0), Plano(meta, "B", dia2, 100) };
            // B has no sale on day 1 and 50 on day 2.
            var vendas = new List<MetaProjecaoRetornoViewModel> { Venda("A", dia1, 100), Venda("A", dia2, 100), Venda("B", dia2, 50) };

            var resultado = Repositorio().CalculaEstabelecimentoModalidadeDias(planos, vendas, new List<string> { "A", "B" });

            // B sold nothing on day 1; on day 2 its 50 over 2 days is projected over the 29 days left: 25 * 29 + 50.
            Func<DateTime, string, decimal> tendencia = (data, loja) => resultado.Itens.Single(x => x.Data == data).SubItens.Single(s => s.Nome == loja).Tendencia;
            Assert.Equal(new[] { 0m, 775m }, new[] { tendencia(dia1, "B"), tendencia(dia2, "B") });
        }

        [Fact]
        public void Competencia_compara_o_mes_planejado_com_as_vendas_da_loja()
        {
            // Competencia detail with one monthly plan per store: 1000 for Matriz and 0 for
            // Filial.
            var meta = new MetaProjecao { SubGrupo = 0, Detalhe = (byte)global::Enumerador.dbo.MetaProjecaoDetalhar.Competencia };
            Plano(meta, "Matriz", new DateTime(2024, 3, 1), 1000);
            Plano(meta, "Filial", new DateTime(2024, 3, 1), 0);
            var vendas = new List<MetaProjecaoRetornoViewModel> { Venda("Matriz", new DateTime(2024, 3, 10), 500), Venda("Filial", new DateTime(2024, 3, 12), 200) };

            // The period list holds the single competence label for March 2024.
            var resultado = Repositorio().CalculaEstabelecimentoCompetencia(meta, vendas, new List<string> { "03/2024" });

            // Matriz realized 500 of 1000, so 500 / 1000 * 100 = 50 %; Filial realized 200 against
            // a zero plan and must show 0 %. The rows are sorted, so the order the method returns
            // does not matter.
            Assert.Equal(new[] { "Filial 200 0", "Matriz 500 50" },
                resultado.Itens.Select(x => x.Nome + " " + x.SubItens.Single().Realizado.ToString("0.##") + " " + x.SubItens.Single().TendenciaPercentual.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)).OrderBy(x => x));
        }
    }
}
