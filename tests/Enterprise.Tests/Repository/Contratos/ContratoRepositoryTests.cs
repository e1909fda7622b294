/*
 * Exercises ContratoRepository against the shared test database: cancelling an active contract
 * through Salvar and through SalvarSituacao, creating the receivable for a new contract's
 * installment, and saving a status change when no Tipo 5 status exists. Each test builds its own
 * store, company statuses and active contract with ContratoAtivo inside one EntitiesContext. It
 * then calls the repository on that same context and rereads the row with AsNoTracking, so the
 * assertion sees the stored values and not the tracked entity.
 */
using System;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Contratos;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Contratos;
using Xunit;

namespace Enterprise.Tests.Repository.Contratos
{
    /// <summary>
    /// Being in the TillDatabase collection makes xUnit run these tests one at a time with the
    /// other database test classes and share one EntitiesDatabase fixture among them.
    /// </summary>
    [Collection("TillDatabase")]
    public class ContratoRepositoryTests
    {
        /// <summary>
        /// Asking for the fixture makes xUnit create it before the first test runs; the instance
        /// itself is not used.
        /// </summary>
        public ContratoRepositoryTests(EntitiesDatabase database) { }

        /// <summary>A new store's active contract; <paramref name="situacoes"/> are added as the company's other statuses.</summary>
        static Contrato ContratoAtivo(EntitiesContext ctx, string loja, out Usuario usuario, params ContratoSituacao[] situacoes)
        {
            // The person returned by Matriz becomes the contract's PessoaID.
            var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, loja, "Cliente", out var pessoa);
            var e = estabelecimento.EmpresaID;
            // The returned user carries this group's Id, which is built for the contract edit
            // route.
            var grupo = PagamentoRepositoryTests.Grupo(ctx, e, "/Contratos/Contrato/Editar");
            // Ativo, with Tipo 0, is the status every contract made here starts in.
            var ativo = ctx.ContratoSituacao.Add(new ContratoSituacao { EmpresaID = e, Nome = "Ativo", Tipo = 0 });
            // Callers build their statuses without a company, so it is set here. Adding them to
            // the context fills in the caller's own objects, so after SaveChanges a test can read
            // cancelado.ID from the instance it passed in.
            foreach (var situacao in situacoes)
            {
                situacao.EmpresaID = e;
                ctx.ContratoSituacao.Add(situacao);
            }
            // Saving first is needed because the contract below takes ativo.ID.
            ctx.SaveChanges();
            // The user is only built in memory and never saved.
            usuario = new Usuario { Id = null, EmpresaID = e, EstabelecimentoID = estabelecimento.ID, GrupoPermissaoID = grupo.Id };
            var contrato = ctx.Contrato.Add(new Contrato { EmpresaID = e, EstabelecimentoID = estabelecimento.ID, Inicio = DateTime.Today, ContratoSituacaoID = ativo.ID, PessoaID = pessoa.ID });
            ctx.SaveChanges();
            return contrato;
        }

        [Fact]
        public void Salvar_de_contrato_ativo_com_a_situacao_de_cancelamento_cancela_o_contrato()
        {
            using (var ctx = new EntitiesContext())
            {
                // Tipo 1 is the status the test expects to trigger the cancellation.
                var cancelado = new ContratoSituacao { Nome = "Cancelado", Tipo = 1 };
                var contrato = ContratoAtivo(ctx, "Loja Contratos", out var usuario, cancelado);
                // A detached copy with the saved ID, carrying the new status and a cancellation
                // reason; the tracked contrato keeps the Ativo status until the repository acts.
                var edicao = new Contrato { ID = contrato.ID, EmpresaID = contrato.EmpresaID, EstabelecimentoID = contrato.EstabelecimentoID, Inicio = DateTime.Today, ContratoSituacaoID = cancelado.ID,
                    PessoaID = contrato.PessoaID, CanceladoMotivo = "Pedido do cliente" };

                new ContratoRepository(ctx).Salvar(edicao, usuario);

                var gravado = ctx.Contrato.AsNoTracking().Single(x => x.ID == contrato.ID);
                // Both the new status and the Cancelado flag must have been written.
                Assert.Equal(new object[] { cancelado.ID, true }, new object[] { gravado.ContratoSituacaoID, gravado.Cancelado });
            }
        }

        [Fact]
        public void SalvarSituacao_com_a_situacao_de_cancelamento_cancela_o_contrato_que_estava_ativo()
        {
            using (var ctx = new EntitiesContext())
            {
                var cancelado = new ContratoSituacao { Nome = "Cancelado", Tipo = 1 };
                // Unlike the last test in this class, this company also has an Encerrado status
                // with Tipo 5.
                var contrato = ContratoAtivo(ctx, "Loja Situação", out var usuario, cancelado, new ContratoSituacao { Nome = "Encerrado", Tipo = 5 });
                // The shown contract still carries its current Ativo status; the target status is
                // passed to SalvarSituacao as a separate argument.
                var exibido = new Contrato { ID = contrato.ID, EmpresaID = contrato.EmpresaID, ContratoSituacaoID = contrato.ContratoSituacaoID, CanceladoMotivo = "Pedido do cliente" };

                new ContratoRepository(ctx).SalvarSituacao(exibido, cancelado.ID, usuario);

                var gravado = ctx.Contrato.AsNoTracking().Single(x => x.ID == contrato.ID);
                Assert.Equal(new object[] { cancelado.ID, true }, new object[] { gravado.ContratoSituacaoID, gravado.Cancelado });
            }
        }

        [Fact]
        public void ManterDadosSecundariosContrato_de_contrato_novo_sem_socio_gera_a_conta_a_receber_da_parcela()
        {
            using (var ctx = new EntitiesContext())
            {
                // This contract only supplies the company, store, person and Ativo status for the
                // second contract below.
                var ativo = ContratoAtivo(ctx, "Loja Sem Sócio", out var usuario);
                var plano = ctx.PlanoConta.Add(new PlanoConta { EmpresaID = ativo.EmpresaID, Nome = "Mensalidades", Analitica = true });
                ctx.SaveChanges();
                // The contract is added but not saved, so its ID is only filled once
                // ManterDadosSecundariosContrato saves the context; the final query depends on
                // that.
                var contrato = ctx.Contrato.Add(new Contrato { EmpresaID = ativo.EmpresaID, EstabelecimentoID = ativo.EstabelecimentoID, Inicio = DateTime.Today, ContratoSituacaoID = ativo.ContratoSituacaoID,
                    PessoaID = ativo.PessoaID, PlanoContaID = plano.ID });
                // The incoming data asks for financial records (GerarFinanceiro true, not a
                // proposal) and holds one installment of 100 due today.
                var novo = new Contrato { GerarFinanceiro = true, Proposta = false,
                    ContratoFinanceiroParcela = { new ContratoFinanceiroParcela { Parcela = 1, Parcelas = 1, Valor = 100m, Total = 100m, Vencimento = DateTime.Today } } };

                new ContratoRepository(ctx).ManterDadosSecundariosContrato(contrato, novo, usuario);

                // Single also requires that exactly one account was created for the contract.
                Assert.Equal(100m, ctx.Conta.AsNoTracking().Single(x => x.ContratoID == contrato.ID).Total);
            }
        }

        [Fact]
        public void SalvarSituacao_sem_situacao_de_encerramento_configurada_grava_a_situacao_pedida()
        {
            using (var ctx = new EntitiesContext())
            {
                // The company gets Cancelado and Suspenso but no Tipo 5 status.
                var suspenso = new ContratoSituacao { Nome = "Suspenso", Tipo = 3 };
                var contrato = ContratoAtivo(ctx, "Loja Sem Encerramento", out var usuario, new ContratoSituacao { Nome = "Cancelado", Tipo = 1 }, suspenso);

                new ContratoRepository(ctx).SalvarSituacao(new Contrato { ID = contrato.ID, EmpresaID = contrato.EmpresaID, ContratoSituacaoID = contrato.ContratoSituacaoID }, suspenso.ID, usuario);

                // The requested Suspenso status is what must be stored.
                Assert.Equal(suspenso.ID, ctx.Contrato.AsNoTracking().Single(x => x.ID == contrato.ID).ContratoSituacaoID);
            }
        }
    }
}
