/*
 * Integration test that stores a company, a till with its front terminal and a card payment
 * method. It converts a payment view model carrying card codes through ViewModelParaPagamento,
 * then reads the TEF row by the returned GUID to check all three codes.
 */
using System;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Financeiro;
using Models.Movimentacao;
using Repository.Movimentacao;
using ViewModels.Movimentacao;
using Xunit;

namespace Enterprise.Tests.Repository.Movimentacao
{
    [Collection("TillDatabase")]
    public class MovimentoFormaPagamentoRepositoryTests
    {
        public MovimentoFormaPagamentoRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void ViewModelParaPagamento_grava_no_TEF_os_codigos_de_controle_e_de_estabelecimento_enviados()
        {
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja TEF", "Operador", out var pessoa);
                var conta = new ContaFinanceira { EmpresaID = estabelecimento.EmpresaID, Nome = "Caixa" };
                // The till and its FrenteCaixa share one ContaFinanceira, which is saved together
                // with the till.
                var caixa = ctx.Caixa.Add(new Caixa { EmpresaID = estabelecimento.EmpresaID, PessoaID = pessoa.ID, ContaFinanceira = conta, Inicio = DateTime.Today,
                    FrenteCaixa = new FrenteCaixa { EmpresaID = estabelecimento.EmpresaID, Numero = "1", Nome = "Caixa 1", ContaFinanceira = conta } });
                var cartao = ctx.FormaPagamento.Add(new FormaPagamento { EmpresaID = estabelecimento.EmpresaID, Nome = "Cartão" });
                ctx.SaveChanges();
                var pagamento = new PagamentoFormaViewModel { FormaPagamentoId = cartao.ID, Valor = 10m, NSUOriginal = "123456", CodigoAutorizacao = "AUT1", CodigoControle = "CTRL1", CodigoEstabelecimento = "EST1" };

                // The returned payment's GUID is the key used to find its TEF row.
                var guid = new MovimentoFormaPagamentoRepository(ctx).ViewModelParaPagamento(pagamento, caixa, false).GUID;

                // AsNoTracking queries the database, so the call must have saved the row and not
                // only added it to the context.
                var tef = ctx.MovimentoFormaPagamentoTEF.AsNoTracking().Single(t => t.GUID == guid);
                Assert.Equal(new[] { "AUT1", "CTRL1", "EST1" }, new[] { tef.CodigoAutorizacao, tef.CodigoControle, tef.CodigoEstabelecimento });
            }
        }
    }
}
