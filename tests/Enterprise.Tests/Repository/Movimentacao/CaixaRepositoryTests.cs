/*
 * Tests three CaixaRepository operations against the test database. AdiantamentoEstornar reverses
 * one payment of a movement. PosicaoCaixa summarises a till's sales by category. FecharCaixa
 * closes a session when it is given only the register and a destination account. Each test builds
 * its own company through the payment tests' Matriz helper and checks the result by rereading rows
 * with AsNoTracking.
 */
using System;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Enumerador.Financeiro;
using Enumerador.Movimentacao;
using Models;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Movimentacao;
using ViewModels.Movimentacao;
using Xunit;

namespace Enterprise.Tests.Repository.Movimentacao
{
    [Collection("TillDatabase")]
    public class CaixaRepositoryTests
    {
        public CaixaRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void AdiantamentoEstornar_apaga_as_contas_do_pagamento_com_as_filhas_e_mantem_as_dos_outros()
        {
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Adiantamento", "Cliente", out var pessoa);
                var empresaId = estabelecimento.Empresa.ID;
                var forma = ctx.FormaPagamento.Add(new FormaPagamento { EmpresaID = empresaId, Nome = "Dinheiro", Ativo = true });
                var movimento = new Movimento { EmpresaID = empresaId, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, Emissao = DateTime.Now, Situacao = (byte)Movimento.SituacaoMovimento.Pendente };
                // Two payments of 50 and 70 on the same movement. Only the first one is reversed,
                // so the second shows what must survive.
                var estornado = new MovimentoFormaPagamento { GUID = Guid.NewGuid(), FormaPagamento = forma, Valor = 50m };
                var outro = new MovimentoFormaPagamento { GUID = Guid.NewGuid(), FormaPagamento = forma, Valor = 70m };
                movimento.MovimentoFormaPagamento.Add(estornado);
                movimento.MovimentoFormaPagamento.Add(outro);
                ctx.Movimento.Add(movimento);
                ctx.SaveChanges();
                // Each account is tied to the movement and, when a GUID is given, to one payment.
                // That GUID link is how the reversal can tell which accounts belong to which
                // payment.
                Func<Guid?, Conta> conta = guid => ctx.Conta.Add(new Conta
                {
                    EmpresaID = empresaId, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, FormaPagamentoID = forma.ID, MovimentoID = movimento.ID,
                    MovimentoFormaPagamentoGUID = guid, Tipo = (byte)ContaTipo.ContaReceber, Valor = 10m, Parcela = 1, Parcelas = 1, Emissao = DateTime.Now, Vencimento = DateTime.Now
                });
                var doEstornado = conta(estornado.GUID);
                var doOutro = conta(outro.GUID);
                // Saving here assigns the parent IDs, which the child accounts need before they
                // can reference them through ContaOrigemID.
                ctx.SaveChanges();
                // The child accounts have no payment GUID. They reach a payment only through their
                // parent, so deleting them depends on following ContaOrigemID.
                var filhaDoEstornado = conta(null);
                filhaDoEstornado.ContaOrigemID = doEstornado.ID;
                var filhaDoOutro = conta(null);
                filhaDoOutro.ContaOrigemID = doOutro.ID;
                ctx.SaveChanges();

                // The reversal is asked for by the payment's row ID, not by its GUID.
                var resultado = new CaixaRepository(ctx).AdiantamentoEstornar(estornado.ID, new Usuario { EmpresaID = empresaId });

                Assert.True(resultado.Success, resultado.Message);
                var restantes = ctx.Conta.AsNoTracking().Where(c => c.MovimentoID == movimento.ID).ToDictionary(c => c.ID, c => c.ContaOrigemID);
                // Only the other payment's account and its child remain. The reversed payment's
                // account and its child are both gone.
                Assert.Equal(new[] { doOutro.ID, filhaDoOutro.ID }, restantes.Keys.OrderBy(id => id));
                // The surviving child still points at its own parent.
                Assert.Equal(doOutro.ID, restantes[filhaDoOutro.ID]);
            }
        }

        [Fact]
        public void PosicaoCaixa_da_uma_linha_por_categoria_com_o_total_dos_seus_produtos()
        {
            // The user needs a generated Id and is saved to Users for this test, so the finally
            // block can find and remove it afterwards.
            var usuario = new Usuario { Id = Guid.NewGuid().ToString(), Email = "caixa@posicao.example" };
            try
            {
                using (var ctx = new EntitiesContext())
                {
                    var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Posição", "Operador", out var pessoa);
                    var empresaId = estabelecimento.EmpresaID;
                    // UserName is set to the Id before saving, and the user gets the new company,
                    // establishment and person.
                    usuario.UserName = usuario.Id; usuario.EmpresaID = empresaId; usuario.EstabelecimentoID = estabelecimento.ID; usuario.PessoaID = pessoa.ID;
                    ctx.Users.Add(usuario);
                    var conta = new ContaFinanceira { EmpresaID = empresaId, Nome = "Caixa" };
                    var caixa = ctx.Caixa.Add(new Caixa { EmpresaID = empresaId, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, ContaFinanceira = conta, Inicio = DateTime.Today,
                        FrenteCaixa = new FrenteCaixa { EmpresaID = empresaId, Numero = "1", Nome = "Caixa 1", ContaFinanceira = conta } });
                    // Two products of one category sold in one sale.
                    var bebidas = new Categoria { EmpresaID = empresaId, Nome = "Bebidas" };
                    var venda = new Movimento { EmpresaID = empresaId, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, Caixa = caixa, Emissao = DateTime.Now,
                        Natureza = (short)MovimentoNatureza.Saida, Situacao = (byte)VendaSituacao.Encerrada, Total = 25m };
                    // Suco sells 2 for a total of 10 and Água sells 3 for a total of 15, both in
                    // Bebidas, so the expected single row is quantity 5 and total 25.
                    venda.MovimentoItem.Add(new MovimentoItem { Item = new Item { EmpresaID = empresaId, Nome = "Suco", Categoria = bebidas }, Qde = 2, Valor = 5m, ValorTotal = 10m });
                    venda.MovimentoItem.Add(new MovimentoItem { Item = new Item { EmpresaID = empresaId, Nome = "Água", Categoria = bebidas }, Qde = 3, Valor = 5m, ValorTotal = 15m });
                    ctx.Movimento.Add(venda);
                    ctx.SaveChanges();

                    // ExibirMovimentosPorCategoria is what asks for the per-category rows read
                    // below.
                    var resultado = new CaixaRepository(ctx).PosicaoCaixa(new PosicaoCaixaFiltrosViewModel { Id = caixa.ID, EmpresaId = empresaId, ExibirMovimentosPorCategoria = true });

                    Assert.True(resultado.Success, resultado.Message);
                    // Assert.Single fails unless the two products of one category collapse into
                    // one row.
                    var linha = Assert.Single(resultado.Result.PedidosPorCategoria);
                    Assert.Equal(("Bebidas", 5m, 25m), (linha.Categoria, linha.Quantidade, linha.Total));
                }
            }
            finally
            {
                // The till's first user stands for other tests' imports: this one leaves.
                using (var ctx = new EntitiesContext())
                {
                    var gravado = ctx.Users.Find(usuario.Id);
                    // The user is removed only if it was stored, which covers a failure before the
                    // first SaveChanges.
                    if (gravado != null) { ctx.Users.Remove(gravado); ctx.SaveChanges(); }
                }
            }
        }

        [Fact]
        public void FecharCaixa_sem_GUID_fecha_o_caixa_aberto_do_usuario_na_frente()
        {
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Fechar Caixa", "Operador", out var pessoa);
                var conta = new ContaFinanceira { EmpresaID = estabelecimento.EmpresaID, Nome = "Caixa" };
                var destino = ctx.ContaFinanceira.Add(new ContaFinanceira { EmpresaID = estabelecimento.EmpresaID, Nome = "Cofre" });
                // The session has a start and no Conclusao, so it is open before FecharCaixa runs.
                var caixa = ctx.Caixa.Add(new Caixa { EmpresaID = estabelecimento.EmpresaID, PessoaID = pessoa.ID, ContaFinanceira = conta, Inicio = DateTime.Today,
                    FrenteCaixa = new FrenteCaixa { EmpresaID = estabelecimento.EmpresaID, Numero = "1", Nome = "Caixa 1", ContaFinanceira = conta } });
                ctx.SaveChanges();
                // The screen sends the register and the destination account, not the session's GUID.
                var modelo = new Caixa { FrenteCaixaID = caixa.FrenteCaixaID, ContaFinanceiroDestinoID = destino.ID };

                // The repository has to find the open session from the register and the user's
                // person, since the model carries no session ID.
                new CaixaRepository(ctx).FecharCaixa(modelo, new Usuario { EmpresaID = estabelecimento.EmpresaID, PessoaID = pessoa.ID });

                // A non-null Conclusao, read back from the database, shows that the session found
                // this way was closed.
                Assert.NotNull(ctx.Caixa.AsNoTracking().Single(x => x.ID == caixa.ID).Conclusao);
            }
        }
    }
}
