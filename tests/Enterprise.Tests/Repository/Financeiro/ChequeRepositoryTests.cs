/*
 * Checks ChequeRepository.Salvar on a cheque already compensated. A detached edit with a new
 * number and a financial account, but without Situacao, Compensado, company or store, is saved.
 * The stored row must show the new number, keep Situacao 1 and hold the chosen ContaFinanceiraID.
 */
using System;
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.dbo;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Financeiro;
using Xunit;

namespace Enterprise.Tests.Repository.Financeiro
{
    [Collection("TillDatabase")]
    public class ChequeRepositoryTests
    {
        public ChequeRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Salvar_de_cheque_compensado_guarda_a_situacao_e_grava_a_conta_financeira()
        {
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Cheques", "Cliente", out var pessoa);
                var e = estabelecimento.EmpresaID;
                var contaFinanceira = ctx.ContaFinanceira.Add(new ContaFinanceira { EmpresaID = e, Nome = "Conta corrente", Ativo = true });
                var banco = ctx.Banco.Add(new Banco { Nome = "Banco" });
                var grupo = PagamentoRepositoryTests.Grupo(ctx, e, "/Financeiro/Cheque/Editar");
                ctx.SaveChanges();
                // The stored cheque starts with Situacao 1 and a Compensado date.
                var cheque = ctx.Cheque.Add(new Cheque { EmpresaID = e, EstabelecimentoID = estabelecimento.ID, Entrada = DateTime.Today, Vencimento = DateTime.Today, Valor = 80m,
                    Numero = "10", TitularID = pessoa.ID, PessoaID = pessoa.ID, BancoID = banco.ID, CMC7 = "123", Situacao = 1, Compensado = DateTime.Today });
                ctx.SaveChanges();
                var usuario = new Usuario { Id = null, EmpresaID = e, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, GrupoPermissaoID = grupo.Id };
                // Situacao is left at its default in the edit, so a stored 1 shows the status was
                // not taken from this object.
                var edicao = new Cheque { ID = cheque.ID, Vencimento = DateTime.Today, Valor = 80m, Numero = "11", TitularID = pessoa.ID, PessoaID = pessoa.ID, BancoID = banco.ID,
                    CMC7 = "123", ContaFinanceiraID = contaFinanceira.ID };

                new ChequeRepository(ctx).Salvar(edicao, usuario);

                var gravado = ctx.Cheque.AsNoTracking().Single(x => x.ID == cheque.ID);
                // The byte cast is needed for Equals to match the boxed Situacao.
                Assert.Equal(new object[] { "11", (byte)1, contaFinanceira.ID }, new object[] { gravado.Numero, gravado.Situacao, gravado.ContaFinanceiraID });
            }
        }
    }
}
