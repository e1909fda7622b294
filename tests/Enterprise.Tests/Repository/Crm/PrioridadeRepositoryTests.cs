/*
 * Checks two guards of PrioridadeRepository.Salvar: a user whose group only covers the edit route
 * cannot insert a priority, and saving with another company's priority ID leaves that row
 * unchanged. Each test writes through one context and verifies in a fresh one, so the outcome
 * comes from the database and not from entities the first context still tracks.
 */
using System;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Crm;
using Models.Seguranca;
using Repository.Crm;
using Xunit;

namespace Enterprise.Tests.Repository.Crm
{
    [Collection("TillDatabase")]
    public class PrioridadeRepositoryTests
    {
        public PrioridadeRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Salvar_sem_o_direito_de_incluir_nao_grava_a_prioridade()
        {
            // Kept outside the using so the second context can query by it.
            int empresaId;
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Prioridades", "Cliente", out _);
                empresaId = estabelecimento.EmpresaID;
                // The group grants only the Editar route, not the right to include.
                var grupo = PagamentoRepositoryTests.Grupo(ctx, empresaId, "/CRM/Prioridade/Editar");
                ctx.SaveChanges();

                // Assert.Throws demands the exact type Exception, not a subclass, and the message
                // must mention autorização.
                Assert.Contains("autorização", Assert.Throws<Exception>(() => new PrioridadeRepository(ctx).Salvar(new Prioridade { EmpresaID = empresaId, Nome = "Alta", Cor = "red" }, new Usuario { Id = null, EmpresaID = empresaId, EstabelecimentoID = estabelecimento.ID, GrupoPermissaoID = grupo.Id })).Message);
            }
            // No priority may exist for the company, which also shows nothing was written before
            // the exception.
            using (var ctx = new EntitiesContext())
                Assert.False(ctx.Prioridade.Any(p => p.EmpresaID == empresaId));
        }

        [Fact]
        public void Salvar_nao_altera_a_prioridade_de_outra_empresa()
        {
            long prioridadeId;
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Prioridades Edita", "Cliente", out _);
                // A second store whose company owns the priority the first company will try to
                // edit.
                var outra = PagamentoRepositoryTests.Matriz(ctx, "Loja Prioridades Outra", "Cliente", out _);
                var prioridade = ctx.Prioridade.Add(new Prioridade { EmpresaID = outra.EmpresaID, Nome = "Alta", Cor = "red" });
                var grupo = PagamentoRepositoryTests.Grupo(ctx, estabelecimento.EmpresaID, "/CRM/Prioridade/Editar");
                ctx.SaveChanges();
                prioridadeId = prioridade.ID;

                // The edit sends the other company's priority ID under the user's own company with
                // a new name; no exception is expected.
                new PrioridadeRepository(ctx).Salvar(new Prioridade { ID = prioridade.ID, EmpresaID = estabelecimento.EmpresaID, Nome = "Baixa", Cor = "green" }, new Usuario { Id = null, EmpresaID = estabelecimento.EmpresaID, EstabelecimentoID = estabelecimento.ID, GrupoPermissaoID = grupo.Id });
            }
            using (var ctx = new EntitiesContext())
                Assert.Equal("Alta", ctx.Prioridade.Find(prioridadeId).Nome);
        }
    }
}
