/*
 * Tests ContaFinanceiraRepository.Salvar through UnitOfWork against the shared test database. A
 * new account with an opening balance must produce exactly one reconciliation entry of the
 * initial-value type. Editing an account must keep an already encoded collection-agent token as it
 * is. Each test creates its own company and a permission group granted the key for the action,
 * then calls Save on the unit after Salvar.
 */
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Enumerador.Financeiro;
using Infra.Security;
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
                // The group must be saved before its Id is put on the user.
                var grupo = PagamentoRepositoryTests.Grupo(ctx, empresa.ID, "/Financeiro/ContaFinanceira/Novo");
                ctx.SaveChanges();
                var contaFinanceira = new ContaFinanceira { EmpresaID = empresa.ID, Nome = "Conta corrente", Ativo = true, SaldoInicial = 250m };

                var unidade = new UnitOfWork(ctx);
                // The user is built by hand with no Id, carrying only the company and the
                // permission group.
                unidade.ContaFinanceiraRepository.Salvar(contaFinanceira, new Usuario { Id = null, EmpresaID = empresa.ID, GrupoPermissaoID = grupo.Id });
                unidade.Save();

                // Single also proves that only one entry is made for the new account. AsNoTracking
                // reads the stored row.
                var conferencia = ctx.Conferencia.AsNoTracking().Single(c => c.ContaFinanceiraID == contaFinanceira.ID);
                Assert.Equal((byte)ConferenciaTipo.ValorInicial, conferencia.Tipo);
                Assert.Equal(250m, conferencia.Valor);
                // The opening balance stands alone, with no payment, reversal, transfer or till
                // linked.
                Assert.True(conferencia.PagamentoID == null && conferencia.EstornoID == null && conferencia.TransferenciaContaID == null && conferencia.CaixaID == null);
            }
        }

        [Fact]
        public void Salvar_de_uma_conta_editada_com_o_token_guardado_do_agente_cobrador_nao_o_codifica_de_novo()
        {
            // The token is encoded once up front, so the stored token and the resent one are the
            // same encoded string.
            var guardado = Cryptography.Codificar("token-itau");
            // editada is a detached copy built outside any context, as an edit form posts the
            // account back.
            var editada = new ContaFinanceira { Nome = "Itaú", Ativo = true, ContaBancaria = true, Boleto = true };
            Usuario usuario;
            int agenteId;
            using (var ctx = new EntitiesContext())
            {
                var empresa = new Empresa { Nome = "Loja Token Itaú" };
                ctx.Empresa.Add(empresa);
                ctx.SaveChanges();
                var grupo = PagamentoRepositoryTests.Grupo(ctx, empresa.ID, "/Financeiro/ContaFinanceira/Editar");
                var conta = new ContaFinanceira { EmpresaID = empresa.ID, Nome = "Itaú", Ativo = true, ContaBancaria = true, Boleto = true };
                var agente = new ContaFinanceiraAgenteCobrador { Ativo = true, Carteira = "0", CedenteNome = "0", Modelo = (byte)AgenteCobradorModelo.ItauAPI, Token = guardado };
                conta.ContaFinanceiraAgenteCobrador.Add(agente);
                ctx.ContaFinanceira.Add(conta);
                ctx.SaveChanges();
                usuario = new Usuario { Id = null, EmpresaID = empresa.ID, GrupoPermissaoID = grupo.Id };
                agenteId = agente.ID;
                editada.ID = conta.ID;
                editada.EmpresaID = empresa.ID;
            }
            // The edit form sends the agent back as it was loaded, with the stored token.
            editada.ContaFinanceiraAgenteCobrador.Add(new ContaFinanceiraAgenteCobrador { ID = agenteId, ContaFinanceiraID = editada.ID, Ativo = true, Modelo = (byte)AgenteCobradorModelo.ItauAPI, Token = guardado });

            // Saving in a fresh context keeps the first context's tracked entities out of the
            // update.
            using (var ctx = new EntitiesContext())
            {
                var unidade = new UnitOfWork(ctx);
                unidade.ContaFinanceiraRepository.Salvar(editada, usuario);
                unidade.Save();
            }

            // Decoding once must give the plain token. If Salvar had encoded the resent value
            // again, a single decode would not restore it.
            using (var ctx = new EntitiesContext())
                Assert.Equal("token-itau", Cryptography.Decodificar(ctx.ContaFinanceiraAgenteCobrador.Find(agenteId).Token));
        }
    }
}
