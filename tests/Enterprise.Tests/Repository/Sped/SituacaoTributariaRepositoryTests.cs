/*
 * Checks that SituacaoTributariaRepository.ObterSituacaoTributariaPorTipo, for an exit operation
 * (Tipo 2), returns only exit CSTs of the requested tax. Four codes are added: IPI 00 and 50, and
 * PIS 01 and 50. In the public CST tables, IPI 00 is an entry code and 50 an exit one. PIS 01 is
 * an output code and 50 an input credit one. So the exit must get IPI "50" and PIS "01".
 */
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.dbo;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Sped;
using Repository.Sped;
using Xunit;

namespace Enterprise.Tests.Repository.Sped
{
    [Collection("TillDatabase")]
    public class SituacaoTributariaRepositoryTests
    {
        public SituacaoTributariaRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void ObterSituacaoTributariaPorTipo_da_a_saida_os_CST_de_saida_do_IPI_e_do_PIS()
        {
            using (var ctx = new EntitiesContext())
            {
                var empresa = new Empresa { Nome = "Loja que vende" };
                // One Operacao is enough here; its company and price table are inserted with it
                // through navigation properties.
                var saida = new Operacao { Empresa = empresa, Nome = "Venda", Modelo = "55", Tipo = 2, Preco = new Preco { Empresa = empresa, Nome = "Tabela" } };
                ctx.Operacao.Add(saida);
                foreach (var codigo in new[] { "00", "50" })
                    ctx.SituacaoTributaria.Add(new SituacaoTributaria { Codigo = codigo, Nome = "IPI " + codigo, Tipo = (byte)global::Enumerador.Fiscal.CstTipo.IPI });
                foreach (var codigo in new[] { "01", "50" })
                    ctx.SituacaoTributaria.Add(new SituacaoTributaria { Codigo = codigo, Nome = "PIS " + codigo, Tipo = (byte)global::Enumerador.Fiscal.CstTipo.PIS });
                ctx.SaveChanges();
                var repositorio = new SituacaoTributariaRepository(ctx);

                // Code "50" exists for both IPI and PIS, so this result also shows the tax type
                // filters the list before the operation's direction does.
                Assert.Equal(new[] { "50" }, repositorio.ObterSituacaoTributariaPorTipo((byte)global::Enumerador.Fiscal.CstTipo.IPI, saida.ID).Select(x => x.Codigo));
                Assert.Equal(new[] { "01" }, repositorio.ObterSituacaoTributariaPorTipo((byte)global::Enumerador.Fiscal.CstTipo.PIS, saida.ID).Select(x => x.Codigo));
            }
        }
    }
}
