using System;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Enumerador.Financeiro;
using Models;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Movimentacao;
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
                var estornado = new MovimentoFormaPagamento { GUID = Guid.NewGuid(), FormaPagamento = forma, Valor = 50m };
                var outro = new MovimentoFormaPagamento { GUID = Guid.NewGuid(), FormaPagamento = forma, Valor = 70m };
                movimento.MovimentoFormaPagamento.Add(estornado);
                movimento.MovimentoFormaPagamento.Add(outro);
                ctx.Movimento.Add(movimento);
                ctx.SaveChanges();
                Func<Guid?, Conta> conta = guid => ctx.Conta.Add(new Conta
                {
                    EmpresaID = empresaId, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, FormaPagamentoID = forma.ID, MovimentoID = movimento.ID,
                    MovimentoFormaPagamentoGUID = guid, Tipo = (byte)ContaTipo.ContaReceber, Valor = 10m, Parcela = 1, Parcelas = 1, Emissao = DateTime.Now, Vencimento = DateTime.Now
                });
                var doEstornado = conta(estornado.GUID);
                var doOutro = conta(outro.GUID);
                ctx.SaveChanges();
                var filhaDoEstornado = conta(null);
                filhaDoEstornado.ContaOrigemID = doEstornado.ID;
                var filhaDoOutro = conta(null);
                filhaDoOutro.ContaOrigemID = doOutro.ID;
                ctx.SaveChanges();

                var resultado = new CaixaRepository(ctx).AdiantamentoEstornar(estornado.ID, new Usuario { EmpresaID = empresaId });

                Assert.True(resultado.Success, resultado.Message);
                var restantes = ctx.Conta.AsNoTracking().Where(c => c.MovimentoID == movimento.ID).ToDictionary(c => c.ID, c => c.ContaOrigemID);
                Assert.Equal(new[] { doOutro.ID, filhaDoOutro.ID }, restantes.Keys.OrderBy(id => id));
                Assert.Equal(doOutro.ID, restantes[filhaDoOutro.ID]);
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
                var caixa = ctx.Caixa.Add(new Caixa { EmpresaID = estabelecimento.EmpresaID, PessoaID = pessoa.ID, ContaFinanceira = conta, Inicio = DateTime.Today,
                    FrenteCaixa = new FrenteCaixa { EmpresaID = estabelecimento.EmpresaID, Numero = "1", Nome = "Caixa 1", ContaFinanceira = conta } });
                ctx.SaveChanges();
                // The screen sends the register and the destination account, not the session's GUID.
                var modelo = new Caixa { FrenteCaixaID = caixa.FrenteCaixaID, ContaFinanceiroDestinoID = destino.ID };

                new CaixaRepository(ctx).FecharCaixa(modelo, new Usuario { EmpresaID = estabelecimento.EmpresaID, PessoaID = pessoa.ID });

                Assert.NotNull(ctx.Caixa.AsNoTracking().Single(x => x.ID == caixa.ID).Conclusao);
            }
        }
    }
}
