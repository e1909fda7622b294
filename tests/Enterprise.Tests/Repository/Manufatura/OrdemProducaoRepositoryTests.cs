/*
 * Checks that OrdemProducaoRepository.SalvarAjuste recomputes the order's costs from every raw
 * material line and every resource line, not just one. The test saves an order in production with
 * two raw materials and two resources, each with a planned quantity and a unit cost. It then sends
 * a view model that adds a quantity of 1 to each line. Finally it rereads the stored totals.
 */
using System;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Enumerador.Manufatura;
using Models;
using Models.Estoque;
using Models.Manufatura;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Manufatura;
using ViewModels.Manufatura;
using Xunit;

namespace Enterprise.Tests.Repository.Manufatura
{
    [Collection("TillDatabase")]
    public class OrdemProducaoRepositoryTests
    {
        public OrdemProducaoRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void SalvarAjuste_de_varias_linhas_soma_o_custo_de_todas_as_materias_primas_e_recursos()
        {
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Producao", "Operador", out var pessoa);
                var empresaId = estabelecimento.Empresa.ID;
                var setor = new Setor { EmpresaID = empresaId, EstabelecimentoID = estabelecimento.ID, Nome = "Fabrica" };
                var ordem = new OrdemProducao { EmpresaID = empresaId, EstabelecimentoID = estabelecimento.ID, Situacao = (byte)OrdemProducaoSituacao.EmProducao, Emissao = DateTime.Now, Inicio = DateTime.Now, PrevisaoConclusao = DateTime.Now };
                // Flour has 10 planned at cost 3 and sugar has 5 planned at cost 2, so the
                // material cost before the adjustment would be 30 + 10 = 40.
                foreach (var (nome, planejada, custo) in new[] { ("Farinha", 10m, 3m), ("Acucar", 5m, 2m) })
                    ordem.OrdemProducaoMateriaPrima.Add(new OrdemProducaoMateriaPrima { Item = new Item { EmpresaID = empresaId, Nome = nome }, Setor = setor, QdePlanejada = planejada, Custo = custo });
                // The oven runs 2 at cost 10 and the baker 1 at cost 5, so the resource cost
                // before the adjustment would be 20 + 5 = 25.
                foreach (var (nome, qde, custo) in new[] { ("Forno", 2m, 10m), ("Padeiro", 1m, 5m) })
                    ordem.OrdemProducaoRecurso.Add(new OrdemProducaoRecurso { RecursoProducao = new RecursoProducao { EmpresaID = empresaId, Nome = nome, UnidadeNome = "h" }, Qde = qde, Custo = custo });
                ctx.OrdemProducao.Add(ordem);
                ctx.SaveChanges();

                // The view model points at the saved lines by ID and asks for an adjustment of 1
                // on each.
                var modelo = new OrdemProducaoViewModel { ID = ordem.ID };
                foreach (var m in ordem.OrdemProducaoMateriaPrima)
                    modelo.OrdemProducaoMateriaPrimaViewModel.Add(new OrdemProducaoMateriaPrimaViewModel { ID = m.ID, ItemNome = m.Item.Nome, Qde = 1m });
                foreach (var r in ordem.OrdemProducaoRecurso)
                    modelo.OrdemProducaoRecursoViewModel.Add(new OrdemProducaoRecursoViewModel { ID = r.ID, RecursoNome = r.RecursoProducao.Nome, Qde = 1m });

                var resultado = new OrdemProducaoRepository(ctx).SalvarAjuste(modelo, new Usuario { EmpresaID = empresaId, PessoaID = pessoa.ID });

                Assert.True(resultado.Success, resultado.Message);
                var salva = ctx.OrdemProducao.AsNoTracking().Single(o => o.ID == ordem.ID);
                // Each adjustment adds to the line's quantity: (10 + 1) × 3 = 33 and (5 + 1) × 2 =
                // 12, which gives 45.
                Assert.Equal((10m + 1m) * 3m + (5m + 1m) * 2m, salva.CustoTotalProduto);
                // Resources follow the same rule: (2 + 1) × 10 = 30 and (1 + 1) × 5 = 10, which
                // gives 40.
                Assert.Equal((2m + 1m) * 10m + (1m + 1m) * 5m, salva.CustoTotalRecurso);
                // The order total is the product cost plus the resource cost, 45 + 40 = 85.
                Assert.Equal(45m + 40m, salva.CustoTotal);
            }
        }
    }
}
