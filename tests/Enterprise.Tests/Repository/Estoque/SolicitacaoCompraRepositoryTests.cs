/*
 * Checks SolicitacaoCompraRepository.NovoRegistro for a user whose group grants only the Novo
 * route. The request arrives marked Situacao 1 with the user's own person as approver, and it must
 * be stored as Situacao 0 with no approver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Estoque;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Estoque;
using Xunit;

namespace Enterprise.Tests.Repository.Estoque
{
    [Collection("TillDatabase")]
    public class SolicitacaoCompraRepositoryTests
    {
        public SolicitacaoCompraRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void NovoRegistro_sem_permissao_de_aprovar_grava_a_solicitacao_pendente()
        {
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Compras", "Comprador", out var pessoa);
                var e = estabelecimento.EmpresaID;
                var setor = ctx.Setor.Add(new Setor { EmpresaID = e, EstabelecimentoID = estabelecimento.ID, Nome = "Almoxarifado", Ativo = true });
                var item = ctx.Item.Add(new Item { EmpresaID = e, Nome = "Papel" });
                var medida = ctx.Medida.Add(new Medida { EmpresaID = e, Nome = "Unidade" });
                // Only the Novo route is granted, which the test name treats as lacking the right
                // to approve.
                var grupo = PagamentoRepositoryTests.Grupo(ctx, e, "/Estoque/SolicitacaoCompra/Novo");
                ctx.SaveChanges();
                var usuario = new Usuario { Id = null, EmpresaID = e, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, GrupoPermissaoID = grupo.Id };
                // The request carries no EmpresaID; the lookup by the user's company only finds it
                // if NovoRegistro fills it in.
                var solicitacao = new SolicitacaoCompra { SetorID = setor.ID, ItemID = item.ID, MedidaID = medida.ID, Quantidade = 2, Fator = 1,
                    LimiteEntrega = DateTime.Today, Situacao = 1, AprovadoID = pessoa.ID };

                new SolicitacaoCompraRepository(ctx).NovoRegistro(new List<SolicitacaoCompra> { solicitacao }, usuario);

                var gravada = ctx.SolicitacaoCompra.AsNoTracking().Single(x => x.EmpresaID == e);
                // The zero is cast to byte because object arrays compare with Equals, and a boxed
                // int 0 does not equal a boxed byte 0.
                Assert.Equal(new object[] { (byte)0, null }, new object[] { gravada.Situacao, gravada.AprovadoID });
            }
        }
    }
}
