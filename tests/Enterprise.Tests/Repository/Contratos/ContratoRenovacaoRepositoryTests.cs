/*
 * Checks that ContratoRenovacaoRepository.Salvar renews a contract that has no parcels yet,
 * creating the new parcels with the contract's own payment type.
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
    [Collection("TillDatabase")]
    public class ContratoRenovacaoRepositoryTests
    {
        public ContratoRenovacaoRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Salvar_renova_contrato_sem_parcelas_com_a_forma_de_pagamento_do_contrato()
        {
            using (var ctx = new EntitiesContext())
            {
                // The person put out here becomes the contract's client.
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Renovação", "Cliente", out var pessoa);
                var e = estabelecimento.EmpresaID;
                // Grants the renovation edit path to the user's permission group.
                var grupo = PagamentoRepositoryTests.Grupo(ctx, e, "/Contratos/ContratoRenovacao/Editar");
                var plano = ctx.PlanoConta.Add(new PlanoConta { EmpresaID = e, Nome = "Mensalidades", Analitica = true });
                // An active situation for the contract and a renewed one, both created before the
                // renewal runs.
                var ativo = ctx.ContratoSituacao.Add(new ContratoSituacao { EmpresaID = e, Nome = "Ativo", Tipo = 1 });
                ctx.ContratoSituacao.Add(new ContratoSituacao { EmpresaID = e, Nome = "Renovado", Tipo = 2 });
                ctx.SaveChanges();
                // The contract has payment type 3 and no parcels of its own.
                var contrato = ctx.Contrato.Add(new Contrato { EmpresaID = e, EstabelecimentoID = estabelecimento.ID, Inicio = DateTime.Today, ContratoSituacaoID = ativo.ID,
                    PessoaID = pessoa.ID, PlanoContaID = plano.ID, TipoFormaPagamento = 3, TotalAditivosProventos = 0, TotalAditivosDescontos = 0 });
                ctx.SaveChanges();
                // Two parcels at the new monthly value of 90 for this one contract.
                var renovacao = new ContratoRenovacao { Parcelas = 2, Contratos = { new ContratosRenovacaoItens { ContratoID = contrato.ID, ValorMensalNovo = 90m } } };

                new ContratoRenovacaoRepository(ctx).Salvar(renovacao, new Usuario { Id = null, EmpresaID = e, EstabelecimentoID = estabelecimento.ID, GrupoPermissaoID = grupo.Id });

                // Both new parcels must carry the contract's type 3.
                Assert.Equal(new byte[] { 3, 3 }, ctx.ContratoFinanceiroParcela.AsNoTracking().Where(x => x.ContratoID == contrato.ID).Select(x => x.TipoPagamento).ToArray());
            }
        }
    }
}
