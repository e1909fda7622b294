/*
 * Tests how IBPTRepository.Salvar applies an edited table to its child taxes. A table is saved
 * with two NCM taxes at 18. A new object with the same ID then comes back with three differences:
 * the first tax changed to 12, the second left out, and a new NCM at 7. After the save, the stored
 * taxes must be exactly the changed one and the new one. So Salvar updates children matched by ID,
 * inserts those without an ID and deletes those no longer sent.
 */
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Seguranca;
using Models.Sped;
using Repository.Sped;
using Xunit;

namespace Enterprise.Tests.Repository.Sped
{
    [Collection("TillDatabase")]
    public class IBPTRepositoryTests
    {
        public IBPTRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Editar_a_tabela_altera_o_imposto_enviado_inclui_o_novo_e_exclui_o_que_saiu()
        {
            IBPT tabela;
            using (var ctx = new EntitiesContext())
            {
                tabela = ctx.IBPT.Add(new IBPT { Nome = "IBPT 25.1", UFID = 35 });
                tabela.IBPTImpostos.Add(new IBPTImpostos { NCM = "01012100", Estadual = 18 });
                tabela.IBPTImpostos.Add(new IBPTImpostos { NCM = "01012900", Estadual = 18 });
                ctx.SaveChanges();
            }
            // As the screen sends it back: the first tax changed, the second left out, a new one.
            var edicao = new IBPT { ID = tabela.ID, Nome = "IBPT 25.2", UFID = 35 };
            // Only this tax carries its stored ID and IBPTID; the next one has none and is meant
            // to be inserted.
            edicao.IBPTImpostos.Add(new IBPTImpostos { ID = tabela.IBPTImpostos.First().ID, IBPTID = tabela.ID, NCM = "01012100", Estadual = 12 });
            edicao.IBPTImpostos.Add(new IBPTImpostos { NCM = "02011000", Estadual = 7 });

            using (var ctx = new EntitiesContext())
                new IBPTRepository(ctx).Salvar(edicao, new Usuario { Email = "fiscal@ibpt.example" });

            using (var ctx = new EntitiesContext())
                Assert.Equal(new[] { "01012100 12", "02011000 7" }, ctx.IBPTImpostos.Where(x => x.IBPTID == tabela.ID).OrderBy(x => x.NCM).ToList().Select(x => x.NCM + " " + x.Estadual.ToString("0")));
        }
    }
}
