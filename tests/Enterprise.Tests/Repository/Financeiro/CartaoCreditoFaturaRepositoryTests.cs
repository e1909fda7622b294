/*
 * Tests paying and reversing a credit card bill with CartaoCreditoFaturaRepository. ContaNoCartao
 * commits, in its own context, a store with a financial account, a payment method, a card that
 * closes on day 1 and is paid on day 10, an expense chart account and one open payable of 100 on
 * the card. Each test then runs every repository call in a fresh context and reads the outcome
 * back from the database.
 */
using System;
using System.Data.Entity;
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
    public class CartaoCreditoFaturaRepositoryTests
    {
        public CartaoCreditoFaturaRepositoryTests(EntitiesDatabase database) { }

        /// <summary>A new store's card with one open payable of 100 (one cost split) due on the 10th of competencia.</summary>
        static Conta ContaNoCartao(string loja, DateTime competencia, out CartaoCredito cartao, out ContaFinanceira contaFinanceira, out FormaPagamento formaPagamento, out Usuario usuario)
        {
            // The context is disposed before returning, so the out entities are detached and the
            // tests only use their IDs.
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, loja, "Operadora", out var pessoa);
                var e = estabelecimento.EmpresaID;
                contaFinanceira = ctx.ContaFinanceira.Add(new ContaFinanceira { EmpresaID = e, Nome = "Conta corrente", Ativo = true });
                formaPagamento = ctx.FormaPagamento.Add(new FormaPagamento { EmpresaID = e, Nome = "Débito", Ativo = true });
                cartao = ctx.CartaoCredito.Add(new CartaoCredito { EmpresaID = e, EstabelecimentoID = estabelecimento.ID, Nome = "Cartão", Ativo = true, Limite = 1000m, DiaFechamento = 1, DiaPagamento = 10 });
                var plano = ctx.PlanoConta.Add(new PlanoConta { EmpresaID = e, Nome = "Despesas", Analitica = true, Tipo = (byte)PlanoContaTipo.Financeiro, Natureza = (byte)PlanoContaNatureza.Despesa });
                // One group covers both routes the tests call, Pagar and Estornar.
                var grupo = PagamentoRepositoryTests.Grupo(ctx, e, "/Financeiro/CartaoCredito/Pagar", "/Financeiro/CartaoCredito/Estornar");
                ctx.SaveChanges();
                // Vencimento is competencia plus 9 days, the 10th, which matches DiaPagamento; for
                // a competencia of 2026-03-01 it is 2026-03-10.
                var conta = ctx.Conta.Add(new Conta { EmpresaID = e, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, CartaoCreditoID = cartao.ID,
                    Tipo = (byte)ContaTipo.ContaPagar, Valor = 100m, Total = 100m, TotalConta = 100m, Parcela = 1, Parcelas = 1,
                    Emissao = competencia, Vencimento = competencia.AddDays(9), Situacao = (byte)ContaSituacao.Aberto });
                // A single cost split of the whole 100, so its ValorPago can be checked after a
                // reversal.
                conta.ContaRateio.Add(new ContaRateio { EstabelecimentoID = estabelecimento.ID, PlanoContaID = plano.ID, Valor = 100m });
                ctx.SaveChanges();
                usuario = new Usuario { Id = null, EmpresaID = e, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, GrupoPermissaoID = grupo.Id };
                return conta;
            }
        }

        [Fact]
        public void Pagar_em_duas_parcelas_nao_fecha_a_fatura_enquanto_resta_divida()
        {
            // March 2026 is the competence paid in this test.
            var competencia = new DateTime(2026, 3, 1);
            ContaNoCartao("Loja Cartão", competencia, out var cartao, out var contaFinanceira, out var formaPagamento, out var usuario);

            // Two partial payments of 40 and 30, each in its own context, so the second payment
            // only sees the first through what was saved.
            foreach (var valor in new[] { 40m, 30m })
                using (var ctx = new EntitiesContext())
                    new CartaoCreditoFaturaRepository(ctx).Pagar(competencia.AddDays(9), competencia, cartao.ID, contaFinanceira.ID, formaPagamento.ID, valor, usuario);

            using (var ctx = new EntitiesContext())
            {
                // 70 of 100 paid: both bills stay open (Situacao 2).
                var faturas = ctx.CartaoCreditoFatura.AsNoTracking().Where(x => x.CartaoCreditoID == cartao.ID).OrderBy(x => x.ID).ToList();
                // Each payment is expected as its own bill row, in payment order when sorted by
                // ID.
                Assert.Equal(new[] { "40 2", "30 2" }, faturas.Select(x => x.ValorPago.ToString("0.##") + " " + x.Situacao));
            }
        }

        [Fact]
        public void Estornar_pagamento_parcial_devolve_o_valor_pago_do_rateio()
        {
            var competencia = new DateTime(2026, 4, 1);
            var conta = ContaNoCartao("Loja Cartão Estorno", competencia, out var cartao, out var contaFinanceira, out var formaPagamento, out var usuario);

            // A partial payment of 40 out of 100.
            using (var ctx = new EntitiesContext())
                new CartaoCreditoFaturaRepository(ctx).Pagar(competencia.AddDays(9), competencia, cartao.ID, contaFinanceira.ID, formaPagamento.ID, 40m, usuario);

            using (var ctx = new EntitiesContext())
            {
                // After one payment the card has exactly one bill row.
                var faturaId = ctx.CartaoCreditoFatura.Single(x => x.CartaoCreditoID == cartao.ID).ID;
                // Loaded ahead: Estornar reads each payment's payable while its query is still open,
                // which needs SQL Server's multiple active result sets.
                ctx.ContaPagamento.Include(x => x.Conta.ContaRateio).Where(x => x.ContaID == conta.ID).ToList();
                new CartaoCreditoFaturaRepository(ctx).Estornar(faturaId, usuario);

                // After the reversal, the split must show nothing paid.
                Assert.Equal(0m, ctx.ContaRateio.AsNoTracking().Single(r => r.ContaID == conta.ID).ValorPago);
            }
        }
    }
}
