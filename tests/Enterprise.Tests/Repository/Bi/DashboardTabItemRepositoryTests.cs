using System;
using Enterprise.Tests.TillDatabase;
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
                var empresa = ctx.Empresa.Add(new Empresa { Nome = "Loja Painel" });
                var outra = ctx.Empresa.Add(new Empresa { Nome = "Loja Painel Outra" });
                var aba = new DashboardTab { Titulo = "Aba", Dashboard = new Dashboard { MenuBi = new MenuBi { Titulo = "Painel", Empresa = outra } } };
                var item = ctx.DashboardTabItem.Add(new DashboardTabItem { DashboardTab = aba, Titulo = "Texto da outra", Tipo = 7 });
                ctx.SaveChanges();
                itemId = item.ID;

                Assert.Contains("Resultado não encontrado", Assert.Throws<Exception>(() => new DashboardTabItemRepository(ctx).Salvar(new DashboardTabItem { ID = item.ID, DashboardTabID = aba.ID, Titulo = "Texto novo", Tipo = 7 }, new Usuario { Id = null, EmpresaID = empresa.ID })).Message);
            }
            using (var ctx = new EntitiesContext())
                Assert.Equal("Texto da outra", ctx.DashboardTabItem.Find(itemId).Titulo);
        }
    }
}
