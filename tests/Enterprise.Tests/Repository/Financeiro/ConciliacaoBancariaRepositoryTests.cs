using System;
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Enumerador.Financeiro;
using Models;
using Models.dbo;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Financeiro;
using ViewModels.Financeiro;
using Xunit;

namespace Enterprise.Tests.Repository.Financeiro
{
    [Collection("TillDatabase")]
    public class ConciliacaoBancariaRepositoryTests
    {
        public ConciliacaoBancariaRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Estornar_marca_estornados_os_pagamentos_a_receber_e_a_pagar_e_reabre_as_contas()
        {
            int conciliacaoId, empresaId;
            long recebidoId, pagoId;
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Conciliação", "Cliente e fornecedor", out var pessoa);
                var empresa = estabelecimento.Empresa;
                var banco = new Banco { Nome = "Banco Teste" };
                var contaFinanceira = new ContaFinanceira { Nome = "Conta corrente", Banco = banco, ContaBancaria = true, Ativo = true };
                var formaPagamento = new FormaPagamento { Nome = "Boleto", Ativo = true };
                contaFinanceira.EmpresaID = formaPagamento.EmpresaID = empresa.ID;
                ctx.ContaFinanceira.Add(contaFinanceira);
                ctx.FormaPagamento.Add(formaPagamento);
                ctx.SaveChanges();

                Func<ContaTipo, ContaPagamento> contaPaga = tipo =>
                {
                    var conta = new Conta
                    {
                        EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, FormaPagamentoID = formaPagamento.ID,
                        Tipo = (byte)tipo, Valor = 100m, Total = 100m, TotalConta = 100m, Parcela = 1, Parcelas = 1,
                        Emissao = new DateTime(2026, 3, 1), Vencimento = new DateTime(2026, 3, 10), Pagamento = new DateTime(2026, 3, 10),
                        Situacao = (byte)ContaSituacao.Pago
                    };
                    // Only the payable's payment names the financial account, so only its reversal writes a conference entry.
                    var pagamento = new ContaPagamento
                    {
                        FormaPagamentoID = formaPagamento.ID, Data = new DateTime(2026, 3, 10),
                        ContaFinanceiraID = tipo == ContaTipo.ContaPagar ? contaFinanceira.ID : (int?)null,
                        Valor = 100m, Total = 100m, Situacao = (byte)ContaPagamentoSituacao.Pago
                    };
                    conta.ContaPagamento.Add(pagamento);
                    ctx.Conta.Add(conta);
                    return pagamento;
                };
                var recebido = contaPaga(ContaTipo.ContaReceber);
                var pago = contaPaga(ContaTipo.ContaPagar);
                ctx.SaveChanges();

                var transacao = new ConciliacaoBancariaTransacao { Data = new DateTime(2026, 3, 10), Descricao = "Extrato", Valor = 0m };
                foreach (var pagamento in new[] { recebido, pago })
                    transacao.ConciliacaoBancariaTransacaoReferencia.Add(new ConciliacaoBancariaTransacaoReferencia { ContaID = pagamento.ContaID, ContaPagamentoID = pagamento.ID, Valor = 100m });
                var conciliacao = new ConciliacaoBancaria
                {
                    EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, ContaFinanceiraID = contaFinanceira.ID, BancoID = banco.ID,
                    UsuarioID = pessoa.ID, Inicio = new DateTime(2026, 3, 1), Fim = new DateTime(2026, 3, 31),
                    Situacao = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Finalizado
                };
                conciliacao.ConciliacaoBancariaTransacao.Add(transacao);
                ctx.ConciliacaoBancaria.Add(conciliacao);
                ctx.SaveChanges();
                conciliacaoId = conciliacao.ID;
                empresaId = empresa.ID;
                recebidoId = recebido.ID;
                pagoId = pago.ID;
            }

            using (var ctx = new EntitiesContext())
            {
                var resultado = new ConciliacaoBancariaRepository(ctx).Estornar(conciliacaoId, new Usuario { Id = null, EmpresaID = empresaId });
                Assert.True(resultado.Success, resultado.Message);
            }

            using (var ctx = new EntitiesContext())
            {
                foreach (var pagamento in new[] { ctx.ContaPagamento.Find(recebidoId), ctx.ContaPagamento.Find(pagoId) })
                {
                    Assert.Equal((byte)ContaPagamentoSituacao.Estornada, pagamento.Situacao);
                    Assert.Equal((byte)ContaSituacao.Aberto, ctx.Conta.Find(pagamento.ContaID).Situacao);
                }
                Assert.Equal((byte)ConciliacaoBancariaViewModel.TiposSituacao.Estornado, ctx.ConciliacaoBancaria.Find(conciliacaoId).Situacao);
                var estorno = ctx.Estorno.Find(ctx.ContaPagamento.Find(pagoId).EstornoID);
                Assert.Equal("Conta estornada pela conciliação bancaria", estorno.Motivo);
                Assert.Equal(100m, estorno.Total);
                var conferencia = ctx.Conferencia.Single(c => c.EstornoID == estorno.ID);
                Assert.Equal((byte)ConferenciaTipo.EstornoContaPagar, conferencia.Tipo);
            }
        }
    }
}
