/*
 * Tests NegociacaoRepository against the shared test database: cancelling a negotiation, and
 * saving one that turns open receivables into a single new instalment. Negociar seeds a company, a
 * receivable of 100, and the plan, method and permission group a negotiation needs. It saves the
 * negotiation and hands back its ID, the receivable's ID and the user, which the cancel calls then
 * reuse in a new context. Cancelling therefore works from stored rows only.
 */
using System;
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Enumerador.Financeiro;
using Models;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Financeiro;
using Xunit;

namespace Enterprise.Tests.Repository.Financeiro
{
    [Collection("TillDatabase")]
    public class NegociacaoRepositoryTests
    {
        public NegociacaoRepositoryTests(EntitiesDatabase database) { }

        /// <summary>Negotiates one open receivable of 100 into the given new instalments, one a month.</summary>
        static long Negociar(string loja, out long contaId, out Usuario usuario, params decimal[] parcelas)
        {
            // In both callers the instalments add up to 100, the receivable's total.
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, loja, "Cliente", out var pessoa);
                var e = estabelecimento.EmpresaID;
                var grupo = PagamentoRepositoryTests.Grupo(ctx, e, "/Financeiro/Negociacao/Novo", "/Financeiro/Negociacao/Cancelar");
                // PlanoConta, FormaPagamento and Conta get their IDs in the one SaveChanges below,
                // before the negotiation refers to them by ID.
                var plano = ctx.PlanoConta.Add(new PlanoConta { EmpresaID = e, Nome = "Vendas", Analitica = true, Tipo = (byte)PlanoContaTipo.Financeiro, Natureza = (byte)PlanoContaNatureza.Receita });
                var formaPagamento = ctx.FormaPagamento.Add(new FormaPagamento { EmpresaID = e, Nome = "Dinheiro", Ativo = true });
                var conta = ctx.Conta.Add(new Conta { EmpresaID = e, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, Tipo = (byte)ContaTipo.ContaReceber, Valor = 100m, Total = 100m,
                    TotalConta = 100m, Parcela = 1, Parcelas = 1, Emissao = DateTime.Today, Vencimento = DateTime.Today, Situacao = (byte)ContaSituacao.Aberto });
                ctx.SaveChanges();
                // The user's group holds both the new and the cancel keys, so the same user can
                // call Cancelar later.
                usuario = new Usuario { Id = null, EmpresaID = e, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, GrupoPermissaoID = grupo.Id };
                var negociacao = new Negociacao { PessoaID = pessoa.ID, PlanoContaID = plano.ID, FormaPagamentoID = formaPagamento.ID };
                negociacao.NegociacaoConta.Add(new NegociacaoConta { ContaID = conta.ID });
                for (int i = 0; i < parcelas.Length; i++)
                    negociacao.NegociacaoNovaConta.Add(new NegociacaoNovaConta { Valor = parcelas[i], Vencimento = DateTime.Today.AddMonths(i + 1) });
                new NegociacaoRepository(ctx).Salvar(negociacao, usuario);
                contaId = conta.ID;
                return negociacao.ID;
            }
        }

        [Fact]
        public void Cancelar_de_negociacao_em_duas_parcelas_novas_cancela_a_negociacao()
        {
            // Two new instalments of 50 replace the receivable of 100. After Cancelar, the
            // negotiation must read as cancelled.
            var negociacaoId = Negociar("Loja Negociação", out _, out var usuario, 50m, 50m);

            using (var ctx = new EntitiesContext())
            {
                new NegociacaoRepository(ctx).Cancelar(negociacaoId, "Desistência", usuario);

                Assert.Equal((byte)NegociacaoSituacao.Cancelado, ctx.Negociacao.AsNoTracking().Single(x => x.ID == negociacaoId).Situacao);
            }
        }

        [Fact]
        public void Cancelar_de_negociacao_numa_parcela_deixa_a_conta_reaproveitada_em_aberto()
        {
            // A single new instalment of the full 100 replaces the receivable. After Cancelar, the
            // receivable the test name calls reused must be open again.
            var negociacaoId = Negociar("Loja Negociação Desfeita", out var contaId, out var usuario, 100m);

            using (var ctx = new EntitiesContext())
            {
                new NegociacaoRepository(ctx).Cancelar(negociacaoId, "Desistência", usuario);

                Assert.Equal((byte)ContaSituacao.Aberto, ctx.Conta.AsNoTracking().Single(x => x.ID == contaId).Situacao);
            }
        }

        /// <summary>
        /// Attribute arguments cannot be decimal, so the values come in as doubles and are cast to
        /// decimal below.
        /// </summary>
        [Theory]
        [InlineData(new[] { 60.0, 40.0 })]
        [InlineData(new[] { 100.0 })]
        public void Salvar_numa_parcela_nova_deixa_a_parcela_em_aberto_e_nao_muda_as_outras_contas(double[] valores)
        {
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Negociação Única", "Cliente", out var pessoa);
                var e = estabelecimento.EmpresaID;
                var grupo = PagamentoRepositoryTests.Grupo(ctx, e, "/Financeiro/Negociacao/Novo");
                var plano = ctx.PlanoConta.Add(new PlanoConta { EmpresaID = e, Nome = "Vendas", Analitica = true, Tipo = (byte)PlanoContaTipo.Financeiro, Natureza = (byte)PlanoContaNatureza.Receita });
                var formaPagamento = ctx.FormaPagamento.Add(new FormaPagamento { EmpresaID = e, Nome = "Dinheiro", Ativo = true });
                // One open receivable is created per value: 60 and 40, or a single 100. Both sets
                // total the one new instalment of 100.
                var antigas = valores.Select(v => (decimal)v).Select(v => ctx.Conta.Add(new Conta { EmpresaID = e, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, Tipo = (byte)ContaTipo.ContaReceber,
                    Valor = v, Total = v, TotalConta = v, Parcela = 1, Parcelas = 1, Emissao = DateTime.Today, Vencimento = DateTime.Today, Situacao = (byte)ContaSituacao.Aberto })).ToList();
                ctx.SaveChanges();
                var usuario = new Usuario { Id = null, EmpresaID = e, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, GrupoPermissaoID = grupo.Id };
                var negociacao = new Negociacao { PessoaID = pessoa.ID, PlanoContaID = plano.ID, FormaPagamentoID = formaPagamento.ID };
                antigas.ForEach(c => negociacao.NegociacaoConta.Add(new NegociacaoConta { ContaID = c.ID }));
                negociacao.NegociacaoNovaConta.Add(new NegociacaoNovaConta { Valor = 100m, Vencimento = DateTime.Today.AddMonths(1) });
                new NegociacaoRepository(ctx).Salvar(negociacao, usuario);

                // The new instalment's ContaID, read after Salvar, points at the account checked
                // below.
                var novaId = negociacao.NegociacaoNovaConta.Single().ContaID;
                var nova = ctx.Conta.AsNoTracking().Single(c => c.ID == novaId);
                // The byte situation is widened to decimal so the total and the situation compare
                // in one array: 100 and Aberto.
                Assert.Equal(new[] { 100m, (byte)ContaSituacao.Aberto }, new[] { nova.Total, nova.Situacao });
                // The old receivables must keep their totals, 60 and 40 or 100, read untracked
                // from the database.
                Assert.Equal(valores.Select(v => (decimal)v), antigas.Select(c => ctx.Conta.AsNoTracking().Single(x => x.ID == c.ID).Total));
            }
        }
    }
}
