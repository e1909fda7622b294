/*
 * Checks against the shared test database that both period queries of ConferenciaRepository use
 * only the date part of the end of the period. An entry made late on an earlier day must still be
 * returned. Both queries must return the same two of the three seeded entries.
 */
using System;
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.dbo;
using Models.Financeiro;
using Repository.Financeiro;
using Xunit;

namespace Enterprise.Tests.Repository.Financeiro
{
    [Collection("TillDatabase")]
    public class ConferenciaRepositoryTests
    {
        public ConferenciaRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void ObterTodosPorContaFinanceiraPorPeriodo_traz_so_o_periodo_e_os_dias_anteriores_ao_fim_a_qualquer_hora()
        {
            var inicio = new DateTime(2026, 3, 2);
            // fim carries a noon time. An entry at 20:00 on the day before must still count, so
            // the time of fim must not cut that day off.
            var fim = new DateTime(2026, 3, 6, 12, 0, 0);
            int empresaId, contaId;
            using (var ctx = new EntitiesContext())
            {
                var empresa = ctx.Empresa.Add(new Empresa { Nome = "Loja Conferência" });
                ctx.SaveChanges();
                var conta = new ContaFinanceira { EmpresaID = empresa.ID, Nome = "Caixa", Ativo = true };
                // One entry falls on the day before inicio and must be left out. The other two are
                // the expected ones.
                foreach (var quando in new[] { new DateTime(2026, 3, 1, 9, 0, 0), new DateTime(2026, 3, 5, 20, 0, 0), new DateTime(2026, 3, 6, 8, 0, 0) })
                    ctx.Conferencia.Add(new Conferencia { EmpresaID = empresa.ID, ContaFinanceira = conta, Data = quando.Date, Hora = quando.TimeOfDay, Valor = 10m, Historico = "Lançamento" });
                ctx.SaveChanges();
                empresaId = empresa.ID;
                contaId = conta.ID;
            }

            // A second context reads the entries back, so the results come from the database and
            // not from tracked entities.
            using (var ctx = new EntitiesContext())
            {
                var repositorio = new ConferenciaRepository(ctx);
                var esperadas = new[] { new DateTime(2026, 3, 5), new DateTime(2026, 3, 6) };
                Assert.Equal(esperadas, repositorio.ObterTodosPorContaFinanceiraPorPeriodo(contaId, empresaId, inicio, fim).Select(c => c.Data).OrderBy(d => d));
                Assert.Equal(esperadas, repositorio.ObterTodosPorContaFinanceiraPorPeriodoIncludes(contaId, empresaId, inicio, fim).Select(c => c.Data).OrderBy(d => d));
            }
        }
    }
}
