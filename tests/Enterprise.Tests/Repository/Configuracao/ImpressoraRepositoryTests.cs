/*
 * Checks that ImpressoraRepository.ObterProximoCodigo takes the company's next printer code from
 * its largest numeric code.
 */
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Configuracao;
using Repository.Configuracao;
using Xunit;

namespace Enterprise.Tests.Repository.Configuracao
{
    [Collection("TillDatabase")]
    public class ImpressoraRepositoryTests
    {
        public ImpressoraRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Proximo_codigo_segue_o_maior_numerico_mesmo_com_um_codigo_digitado_com_letras()
        {
            using (var ctx = new EntitiesContext())
            {
                // Matriz creates a company and an establishment for the test; the person it puts
                // out is not needed here.
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Impressoras", "Cliente", out _);
                foreach (var codigo in new[] { "3", "COZ1" })
                    ctx.Impressora.Add(new Impressora { EmpresaID = estabelecimento.EmpresaID, EstabelecimentoID = estabelecimento.ID, Codigo = codigo, Nome = "Impressora " + codigo, Caminho = "LPT1" });
                ctx.SaveChanges();

                // The only numeric code is 3, so the next is 4; COZ1 must be skipped rather than
                // break the maximum.
                Assert.Equal(4, new ImpressoraRepository(ctx).ObterProximoCodigo(estabelecimento.EmpresaID));
            }
        }
    }
}
