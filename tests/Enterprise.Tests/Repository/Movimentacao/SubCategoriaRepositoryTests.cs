/*
 * Checks that SubCategoriaRepository.ObterProximoCodigo returns "5" for a company whose
 * subcategory codes are "SC-01" and "4". The non-numeric code does not stop the count, and the
 * next code is one past 4.
 */
using Enterprise.Tests.TillDatabase;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Repository.Movimentacao;
using Xunit;

namespace Enterprise.Tests.Repository.Movimentacao
{
    [Collection("TillDatabase")]
    public class SubCategoriaRepositoryTests
    {
        public SubCategoriaRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Proximo_codigo_passa_por_cima_de_codigo_nao_numerico()
        {
            int empresaID;
            using (var ctx = new EntitiesContext())
            {
                var empresa = ctx.Empresa.Add(new Empresa { Nome = "Empresa das subcategorias" });
                ctx.SaveChanges();
                empresaID = empresa.ID;
                ctx.SubCategoria.Add(new SubCategoria { EmpresaID = empresaID, Nome = "Migrada", Codigo = "SC-01" });
                ctx.SubCategoria.Add(new SubCategoria { EmpresaID = empresaID, Nome = "Bebidas", Codigo = "4" });
                ctx.SaveChanges();
            }
            // A new context makes the repository read the saved subcategories instead of tracked
            // ones.
            using (var ctx = new EntitiesContext())
                Assert.Equal("5", new SubCategoriaRepository(ctx).ObterProximoCodigo(empresaID));
        }
    }
}
