/*
 * Tests ConciliacaoBancariaRepository against the database: reversing a finalized reconciliation,
 * finalizing transaction references, saving an edit that finalizes, and matching an imported bank
 * extract. Each test commits its setup in one EntitiesContext, runs the repository in a second,
 * and checks the stored rows in a third or in the second. The repository methods used here return
 * a result with Success and Message, and passing Message to Assert.True makes a failure show the
 * repository's reason.
 */
using System;
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Enumerador.Financeiro;
using Integration.ConciliacaoBancaria.Modelos;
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
            // IDs are kept outside the using so the later contexts can look the rows up.
            int conciliacaoId, empresaId;
            long recebidoId, pagoId;
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Conciliação", "Cliente e fornecedor", out var pessoa);
                var empresa = estabelecimento.Empresa;
                var banco = new Banco { Nome = "Banco Teste" };
                // The account is a bank account tied to a new bank, which is saved with it.
                var contaFinanceira = new ContaFinanceira { Nome = "Conta corrente", Banco = banco, ContaBancaria = true, Ativo = true };
                var formaPagamento = new FormaPagamento { Nome = "Boleto", Ativo = true };
                // Both new records belong to the store's company.
                contaFinanceira.EmpresaID = formaPagamento.EmpresaID = empresa.ID;
                ctx.ContaFinanceira.Add(contaFinanceira);
                ctx.FormaPagamento.Add(formaPagamento);
                ctx.SaveChanges();

                // Builds a paid account of the given type with one paid payment of 100 and adds it
                // unsaved to the context; it returns the payment so its IDs can be read after
                // SaveChanges.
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
                // One receivable and one payable, both saved by the next call, which fills the IDs
                // the references need.
                var recebido = contaPaga(ContaTipo.ContaReceber);
                var pago = contaPaga(ContaTipo.ContaPagar);
                ctx.SaveChanges();

                var transacao = new ConciliacaoBancariaTransacao { Data = new DateTime(2026, 3, 10), Descricao = "Extrato", Valor = 0m };
                // Each payment is referenced by both its ContaID and its ContaPagamentoID for 100.
                foreach (var pagamento in new[] { recebido, pago })
                    transacao.ConciliacaoBancariaTransacaoReferencia.Add(new ConciliacaoBancariaTransacaoReferencia { ContaID = pagamento.ContaID, ContaPagamentoID = pagamento.ID, Valor = 100m });
                // The reconciliation is already finalized, covering March 2026 on the same account
                // and bank.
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
                // The user carries only the company ID.
                var resultado = new ConciliacaoBancariaRepository(ctx).Estornar(conciliacaoId, new Usuario { Id = null, EmpresaID = empresaId });
                Assert.True(resultado.Success, resultado.Message);
            }

            using (var ctx = new EntitiesContext())
            {
                // Both payments must be reversed and both accounts reopened.
                foreach (var pagamento in new[] { ctx.ContaPagamento.Find(recebidoId), ctx.ContaPagamento.Find(pagoId) })
                {
                    Assert.Equal((byte)ContaPagamentoSituacao.Estornada, pagamento.Situacao);
                    Assert.Equal((byte)ContaSituacao.Aberto, ctx.Conta.Find(pagamento.ContaID).Situacao);
                }
                Assert.Equal((byte)ConciliacaoBancariaViewModel.TiposSituacao.Estornado, ctx.ConciliacaoBancaria.Find(conciliacaoId).Situacao);
                // The payable's payment must point to a reversal record holding the fixed reason
                // text and the 100.
                var estorno = ctx.Estorno.Find(ctx.ContaPagamento.Find(pagoId).EstornoID);
                Assert.Equal("Conta estornada pela conciliação bancaria", estorno.Motivo);
                Assert.Equal(100m, estorno.Total);
                // Single also means the reversal produced exactly one conference entry.
                var conferencia = ctx.Conferencia.Single(c => c.EstornoID == estorno.ID);
                Assert.Equal((byte)ConferenciaTipo.EstornoContaPagar, conferencia.Tipo);
            }
        }

        [Fact]
        public void Finalizar_grava_a_conciliacao_na_transferencia_e_na_conta_do_pagamento_parcial()
        {
            // The user's company is set once the store exists.
            var usuario = new Usuario { Id = null };
            long transferenciaId, contaId;
            // 150 is the sum of the two references added below: 50 for the transfer and 100 for
            // the payment.
            var transacao = new ConciliacaoBancariaTransacao { Data = new DateTime(2026, 3, 10), Valor = 150m };
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Finalizar Conciliação", "Cliente", out var pessoa);
                usuario.EmpresaID = estabelecimento.Empresa.ID;
                var contaFinanceira = new ContaFinanceira { EmpresaID = usuario.EmpresaID, Nome = "Conta corrente", Ativo = true };
                // A transfer of 50 within one store and one financial account.
                var transferencia = new TransferenciaConta
                {
                    EmpresaID = usuario.EmpresaID, EstabelecimentoOrigem = estabelecimento, EstabelecimentoDestino = estabelecimento,
                    ContaFinanceiraOrigem = contaFinanceira, ContaFinanceiraDestino = contaFinanceira, Data = new DateTime(2026, 3, 10), Valor = 50m
                };
                // A paid receivable of 100 with a new payment method, all saved through the
                // payment's graph.
                var pagamento = new ContaPagamento { FormaPagamento = new FormaPagamento { EmpresaID = usuario.EmpresaID, Nome = "Boleto", Ativo = true },
                    Data = new DateTime(2026, 3, 10), Valor = 100m, Total = 100m, Situacao = (byte)ContaPagamentoSituacao.Pago, Conta = new Conta
                {
                    EmpresaID = usuario.EmpresaID, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, Tipo = (byte)ContaTipo.ContaReceber, Valor = 100m, Total = 100m, TotalConta = 100m,
                    Parcela = 1, Parcelas = 1, Emissao = new DateTime(2026, 3, 1), Vencimento = new DateTime(2026, 3, 10), Situacao = (byte)ContaSituacao.Pago
                } };
                ctx.TransferenciaConta.Add(transferencia);
                ctx.ContaPagamento.Add(pagamento);
                ctx.SaveChanges();
                transferenciaId = transferencia.ID;
                contaId = pagamento.ContaID;
                // The references are added only after the save, to a transaction no context
                // tracks.
                transacao.ConciliacaoBancariaTransacaoReferencia.Add(new ConciliacaoBancariaTransacaoReferencia { TransferenciaContaID = transferencia.ID, Valor = 50m });
                transacao.ConciliacaoBancariaTransacaoReferencia.Add(new ConciliacaoBancariaTransacaoReferencia { ContaPagamentoID = pagamento.ID, Valor = 100m });
            }
            // The reconciliation lives only in memory, with no ID, and asks to be finalized.
            var conciliacao = new ConciliacaoBancaria { Finalizar = true };
            conciliacao.ConciliacaoBancariaTransacao.Add(transacao);

            using (var ctx = new EntitiesContext())
            {
                // It is passed by ref, so Finalizar may hand back a different instance; the
                // following SaveChanges commits whatever it left pending on this context.
                var resultado = new ConciliacaoBancariaRepository(ctx).Finalizar(ref conciliacao, usuario);
                Assert.True(resultado.Success, resultado.Message);
                ctx.SaveChanges();
            }

            using (var ctx = new EntitiesContext())
            {
                // Both the transfer and the payment's account must carry the Finalizado value.
                var finalizado = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Finalizado;
                Assert.Equal(finalizado, ctx.TransferenciaConta.Find(transferenciaId).ConciliacaoBancaria);
                Assert.Equal(finalizado, ctx.Conta.Find(contaId).ConciliacaoBancaria);
            }
        }

        [Fact]
        public void Salvar_na_edicao_grava_a_referencia_escolhida_e_finaliza_a_transferencia()
        {
            var usuario = new Usuario { Id = null };
            // The edit sent to Salvar: it asks to finalize and covers March 2026.
            var edicao = new ConciliacaoBancaria { Finalizar = true, Inicio = new DateTime(2026, 3, 1), Fim = new DateTime(2026, 3, 31) };
            int transacaoId;
            long transferenciaId;
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Editar Conciliação", "Cliente", out var pessoa);
                usuario.EmpresaID = estabelecimento.Empresa.ID;
                // The user's group grants the reconciliation edit route.
                usuario.GrupoPermissaoID = PagamentoRepositoryTests.Grupo(ctx, usuario.EmpresaID, "/Financeiro/ConciliacaoBancaria/Editar").Id;
                var contaFinanceira = new ContaFinanceira { EmpresaID = usuario.EmpresaID, Nome = "Conta corrente", Ativo = true };
                var transferencia = new TransferenciaConta
                {
                    EmpresaID = usuario.EmpresaID, EstabelecimentoOrigem = estabelecimento, EstabelecimentoDestino = estabelecimento,
                    ContaFinanceiraOrigem = contaFinanceira, ContaFinanceiraDestino = contaFinanceira, Data = new DateTime(2026, 3, 10), Valor = 50m
                };
                // The stored reconciliation has no Situacao set and one FIT-50 transaction of 50
                // with no references.
                var conciliacao = new ConciliacaoBancaria
                {
                    EmpresaID = usuario.EmpresaID, EstabelecimentoID = estabelecimento.ID, ContaFinanceira = contaFinanceira, Banco = new Banco { Nome = "Banco Teste" },
                    UsuarioID = pessoa.ID, Inicio = edicao.Inicio, Fim = edicao.Fim
                };
                conciliacao.ConciliacaoBancariaTransacao.Add(new ConciliacaoBancariaTransacao { Identificador = "FIT-50", Data = new DateTime(2026, 3, 10), Valor = 50m });
                ctx.TransferenciaConta.Add(transferencia);
                ctx.ConciliacaoBancaria.Add(conciliacao);
                ctx.SaveChanges();
                // The edit takes the saved IDs so Salvar updates this reconciliation.
                edicao.ID = conciliacao.ID;
                edicao.ContaFinanceiraID = contaFinanceira.ID;
                edicao.BancoID = conciliacao.BancoID;
                edicao.UsuarioID = pessoa.ID;
                transacaoId = conciliacao.ConciliacaoBancariaTransacao.Single().ID;
                transferenciaId = transferencia.ID;
            }
            // The edited transaction reuses the saved ID and now references the transfer.
            var transacao = new ConciliacaoBancariaTransacao { ID = transacaoId, Identificador = "FIT-50", Data = new DateTime(2026, 3, 10), Valor = 50m };
            transacao.ConciliacaoBancariaTransacaoReferencia.Add(new ConciliacaoBancariaTransacaoReferencia { TransferenciaContaID = transferenciaId, Valor = 50m });
            edicao.ConciliacaoBancariaTransacao.Add(transacao);

            using (var ctx = new EntitiesContext())
            {
                var resultado = new ConciliacaoBancariaRepository(ctx).Salvar(edicao, usuario);
                Assert.True(resultado.Success, resultado.Message);
            }

            using (var ctx = new EntitiesContext())
            {
                // Single also means the transaction ends with exactly one reference.
                Assert.Equal(transferenciaId, ctx.ConciliacaoBancariaTransacaoReferencia.Single(r => r.ConciliacaoBancariaTransacaoID == transacaoId).TransferenciaContaID);
                Assert.Equal((byte)ConciliacaoBancariaViewModel.TiposSituacao.Finalizado, ctx.TransferenciaConta.Find(transferenciaId).ConciliacaoBancaria);
                // Even with Finalizar set, the test expects the reconciliation itself to stay
                // Importado.
                Assert.Equal((byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado, ctx.ConciliacaoBancaria.Find(edicao.ID).Situacao);
            }
        }

        [Fact]
        public void AuditoriaBancaria_acha_o_banco_pelo_codigo_e_liga_a_transacao_importada_de_uma_conta()
        {
            // The user carries its company ID and the store entity.
            var usuario = new Usuario();
            int transacaoId;
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Auditoria", "Cliente", out var pessoa);
                usuario.EmpresaID = estabelecimento.Empresa.ID;
                usuario.Estabelecimento = estabelecimento;
                // The bank's Codigo is a string, while the extract carries the code as the integer
                // 341, so the lookup has to match one to the other.
                var banco = new Banco { Codigo = "341", Nome = "Itaú" };
                var contaFinanceira = new ContaFinanceira { EmpresaID = usuario.EmpresaID, Nome = "Conta corrente", Banco = banco, ContaBancaria = true, Ativo = true };
                // A paid receivable of 80 due on 12 March.
                var conta = new Conta
                {
                    EmpresaID = usuario.EmpresaID, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, Tipo = (byte)ContaTipo.ContaReceber, Valor = 80m, Total = 80m, TotalConta = 80m,
                    Parcela = 1, Parcelas = 1, Emissao = new DateTime(2026, 3, 1), Vencimento = new DateTime(2026, 3, 12), Situacao = (byte)ContaSituacao.Pago
                };
                // The stored transaction references the account through its navigation property
                // and is saved with the graph.
                var transacao = new ConciliacaoBancariaTransacao { Identificador = "FIT-80", Data = new DateTime(2026, 3, 12), Valor = 80m, Descricao = "Depósito" };
                transacao.ConciliacaoBancariaTransacaoReferencia.Add(new ConciliacaoBancariaTransacaoReferencia { Conta = conta, Valor = 80m });
                // A reconciliation for March that was already imported on this bank's account.
                var importada = new ConciliacaoBancaria
                {
                    EmpresaID = usuario.EmpresaID, EstabelecimentoID = estabelecimento.ID, ContaFinanceira = contaFinanceira, Banco = banco, UsuarioID = pessoa.ID,
                    Inicio = new DateTime(2026, 3, 1), Fim = new DateTime(2026, 3, 31), Situacao = (byte)ConciliacaoBancariaViewModel.TiposSituacao.Importado
                };
                importada.ConciliacaoBancariaTransacao.Add(transacao);
                ctx.ConciliacaoBancaria.Add(importada);
                ctx.SaveChanges();
                transacaoId = transacao.ID;
            }
            var extrato = new Extract { BankAccount = new BankAccount { Bank = new Bank { Code = 341 } }, InitialDate = new DateTime(2026, 3, 1), FinalDate = new DateTime(2026, 3, 31) };
            // The extract's transaction repeats the stored identifier, date and value.
            extrato.Transactions.Add(new Transaction { Id = "FIT-80", Type = "CREDIT", Date = new DateTime(2026, 3, 12), TransactionValue = 80 });

            using (var ctx = new EntitiesContext())
            {
                var auditoria = new ConciliacaoBancariaRepository(ctx).AuditoriaBancaria(extrato, usuario);

                // The bank name must come from the bank found by the extract's code.
                Assert.Equal("Itaú", auditoria.BancoNome);
                // The only audited transaction must point back to the stored transaction's ID.
                Assert.Equal(transacaoId, auditoria.ConciliacaoBancariaTransacao.Single().AuditoriaConciliacaoBancariaTransacaoID);
            }
        }
    }
}
