using System.Linq;
using Enterprise.Tests.TillDatabase;
using Enumerador.Financeiro;
using Models;
using Models.dbo;
using Models.Financeiro;
using Models.Seguranca;
using Repository;
using Xunit;

namespace Enterprise.Tests.Repository.Financeiro
{
    [Collection("TillDatabase")]
    public class ContaFinanceiraRepositoryTests
    {
        public ContaFinanceiraRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Salvar_de_uma_conta_nova_com_saldo_lanca_o_saldo_inicial_sem_vinculo()
        {
            using (var ctx = new EntitiesContext())
            {
                var empresa = new Empresa { Nome = "Loja Saldo Inicial" };
                ctx.Empresa.Add(empresa);
                ctx.SaveChanges();
                var grupo = PagamentoRepositoryTests.Grupo(ctx, empresa.ID, "/Financeiro/ContaFinanceira/Novo");
                ctx.SaveChanges();
                var contaFinanceira = new ContaFinanceira { EmpresaID = empresa.ID, Nome = "Conta corrente", Ativo = true, SaldoInicial = 250m };

                var unidade = new UnitOfWork(ctx);
                unidade.ContaFinanceiraRepository.Salvar(contaFinanceira, new Usuario { Id = null, EmpresaID = empresa.ID, GrupoPermissaoID = grupo.Id });
                unidade.Save();

                var conferencia = ctx.Conferencia.AsNoTracking().Single(c => c.ContaFinanceiraID == contaFinanceira.ID);
                Assert.Equal((byte)ConferenciaTipo.ValorInicial, conferencia.Tipo);
                Assert.Equal(250m, conferencia.Valor);
                Assert.True(conferencia.PagamentoID == null && conferencia.EstornoID == null && conferencia.TransferenciaContaID == null && conferencia.CaixaID == null);
            }
        }
    }
}
