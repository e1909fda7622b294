/*
 * An integration test for closing a Romaneio against the shared till database. It builds a
 * company, a store, a customer, a user, a control panel, an open cash register and a cash payment
 * form. It then adds an order whose whole total of 10 sits in one unpaid payment line, tied to a
 * new Romaneio. RomaneioRepository.MovimentosFechar is called with a payment of 10, equal to the
 * open value. A fresh context then checks that the Romaneio reached Situacao 2 and that the order
 * still has exactly one payment line, of 10. The finally block removes the user whether the test
 * passes or not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Sincronizador;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Configuracao;
using Models.dbo;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Movimentacao;
using Xunit;

namespace Enterprise.Tests.Repository.Movimentacao
{
    /// <summary>
    /// Being in the "TillDatabase" collection makes xUnit run these tests one after another with
    /// the other classes of that collection, all sharing one database.
    /// </summary>
    [Collection("TillDatabase")]
    public class RomaneioRepositoryTests
    {
        /// <summary>
        /// The EntitiesDatabase fixture is received and not stored; the test opens its own
        /// EntitiesContext instances.
        /// </summary>
        public RomaneioRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void MovimentosFechar_aceita_o_valor_em_aberto_de_pedido_que_ainda_traz_sua_forma_de_pagamento_nao_paga()
        {
            // The Id is fixed before setup, so the finally block can find and remove the user even
            // when setup fails partway.
            var usuario = new Usuario { Id = Guid.NewGuid().ToString(), Email = "caixa@romaneio.example" };
            try
            {
                // The IDs are copied out so the second context can look the rows up after the
                // first one is disposed.
                long romaneioID, pedidoID;
                using (var ctx = new EntitiesContext())
                {
                    var empresa = ctx.Empresa.Add(new Empresa { Nome = "Empresa do romaneio" });
                    // Saving here gives the company the ID that every row below uses as EmpresaID.
                    ctx.SaveChanges();
                    var loja = ctx.Estabelecimento.Add(new Estabelecimento { Nome = "Loja", EmpresaID = empresa.ID });
                    var pessoa = ctx.Pessoa.Add(new Pessoa { Nome = "Cliente", EmpresaID = empresa.ID });
                    ctx.SaveChanges();
                    // The user is tied to the company, store and customer just created, and its
                    // UserName is its own Guid Id.
                    usuario.UserName = usuario.Id; usuario.EmpresaID = empresa.ID; usuario.EstabelecimentoID = loja.ID; usuario.PessoaID = pessoa.ID;
                    ctx.Users.Add(usuario);
                    var conta = new ContaFinanceira { EmpresaID = empresa.ID, Nome = "Caixa" };
                    // The control panel's sale account comes from the ExportacaoTests.PlanoConta
                    // helper, which receives the open context and the company ID.
                    ctx.PainelControle.Add(new PainelControle { EmpresaID = empresa.ID, PainelControleMovimentacao = new PainelControleMovimentacao { VendaPlanoContaID = ExportacaoTests.PlanoConta(ctx, empresa.ID) } });
                    // The cash register and its FrenteCaixa share one ContaFinanceira object, so a
                    // single account row is inserted and both point to it.
                    ctx.Caixa.Add(new Caixa { EmpresaID = empresa.ID, PessoaID = pessoa.ID, ContaFinanceira = conta, Inicio = DateTime.Today,
                        FrenteCaixa = new FrenteCaixa { EmpresaID = empresa.ID, Numero = "1", Nome = "Caixa 1", ContaFinanceira = conta } });
                    var dinheiro = ctx.FormaPagamento.Add(new FormaPagamento { EmpresaID = empresa.ID, Nome = "Dinheiro" });
                    ctx.SaveChanges();
                    // The order as it was taken: its whole total in a payment line not paid yet.
                    var pedido = new Movimento { EmpresaID = empresa.ID, EstabelecimentoID = loja.ID, PessoaID = pessoa.ID,
                        Natureza = (short)Movimento.NaturezaOperacao.Entrada, Emissao = DateTime.Now, Total = 10 };
                    // The payment line carries the full order total, 10 of 10, and nothing in the
                    // setup marks it as paid.
                    pedido.MovimentoFormaPagamento.Add(new MovimentoFormaPagamento { FormaPagamentoID = dinheiro.ID, Valor = 10, Total = 10 });
                    // The item references the order by navigation, so one SaveChanges inserts the
                    // order, its payment line, the Romaneio and the item together.
                    var romaneio = ctx.Romaneio.Add(new Romaneio { EmpresaID = empresa.ID, PessoaID = pessoa.ID, RomaneioItem = { new RomaneioItem { Movimento = pedido } } });
                    ctx.SaveChanges();
                    romaneioID = romaneio.ID;
                    pedidoID = pedido.ID;

                    // The closing payment is 10 in Dinheiro, the same form of payment and the same
                    // amount as the open line.
                    new RomaneioRepository(ctx).MovimentosFechar(romaneio.ID, new List<MovimentoFormaPagamento> { new MovimentoFormaPagamento { FormaPagamentoID = dinheiro.ID, Valor = 10, Total = 10 } }, usuario);
                }
                using (var ctx = new EntitiesContext())
                {
                    // A new context reads the saved values rather than the entities the first
                    // context tracked.
                    Assert.Equal(2, ctx.Romaneio.Find(romaneioID).Situacao);
                    // Exactly one value, 10: after closing, the order has one payment line of 10
                    // and no second line beside it.
                    Assert.Equal(new[] { 10m }, ctx.MovimentoFormaPagamento.Where(x => x.MovimentoID == pedidoID).Select(x => x.Valor).ToList());
                }
            }
            finally
            {
                // The till's first user stands for other tests' imports: this one leaves.
                using (var ctx = new EntitiesContext())
                {
                    // The user is removed only if it was saved; otherwise Find returns null and
                    // nothing is done.
                    var gravado = ctx.Users.Find(usuario.Id);
                    if (gravado != null) { ctx.Users.Remove(gravado); ctx.SaveChanges(); }
                }
            }
        }
    }
}
