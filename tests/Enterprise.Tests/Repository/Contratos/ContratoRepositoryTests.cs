using System;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Contratos;
using Models.Seguranca;
using Repository.Contratos;
using Xunit;

namespace Enterprise.Tests.Repository.Contratos
{
    [Collection("TillDatabase")]
    public class ContratoRepositoryTests
    {
        public ContratoRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Salvar_de_contrato_ativo_com_a_situacao_de_cancelamento_cancela_o_contrato()
        {
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Contratos", "Cliente", out var pessoa);
                var e = estabelecimento.EmpresaID;
                var grupo = PagamentoRepositoryTests.Grupo(ctx, e, "/Contratos/Contrato/Editar");
                var ativo = ctx.ContratoSituacao.Add(new ContratoSituacao { EmpresaID = e, Nome = "Ativo", Tipo = 0 });
                var cancelado = ctx.ContratoSituacao.Add(new ContratoSituacao { EmpresaID = e, Nome = "Cancelado", Tipo = 1 });
                ctx.SaveChanges();
                var contrato = ctx.Contrato.Add(new Contrato { EmpresaID = e, EstabelecimentoID = estabelecimento.ID, Inicio = DateTime.Today, ContratoSituacaoID = ativo.ID, PessoaID = pessoa.ID });
                ctx.SaveChanges();
                var edicao = new Contrato { ID = contrato.ID, EmpresaID = e, EstabelecimentoID = estabelecimento.ID, Inicio = DateTime.Today, ContratoSituacaoID = cancelado.ID,
                    PessoaID = pessoa.ID, CanceladoMotivo = "Pedido do cliente" };

                new ContratoRepository(ctx).Salvar(edicao, new Usuario { Id = null, EmpresaID = e, EstabelecimentoID = estabelecimento.ID, GrupoPermissaoID = grupo.Id });

                var gravado = ctx.Contrato.AsNoTracking().Single(x => x.ID == contrato.ID);
                Assert.Equal(new object[] { cancelado.ID, true }, new object[] { gravado.ContratoSituacaoID, gravado.Cancelado });
            }
        }

        [Fact]
        public void SalvarSituacao_com_a_situacao_de_cancelamento_cancela_o_contrato_que_estava_ativo()
        {
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Situação", "Cliente", out var pessoa);
                var e = estabelecimento.EmpresaID;
                var grupo = PagamentoRepositoryTests.Grupo(ctx, e, "/Contratos/Contrato/Editar");
                var ativo = ctx.ContratoSituacao.Add(new ContratoSituacao { EmpresaID = e, Nome = "Ativo", Tipo = 0 });
                var cancelado = ctx.ContratoSituacao.Add(new ContratoSituacao { EmpresaID = e, Nome = "Cancelado", Tipo = 1 });
                ctx.ContratoSituacao.Add(new ContratoSituacao { EmpresaID = e, Nome = "Encerrado", Tipo = 5 });
                ctx.SaveChanges();
                var contrato = ctx.Contrato.Add(new Contrato { EmpresaID = e, EstabelecimentoID = estabelecimento.ID, Inicio = DateTime.Today, ContratoSituacaoID = ativo.ID, PessoaID = pessoa.ID });
                ctx.SaveChanges();
                var exibido = new Contrato { ID = contrato.ID, EmpresaID = e, ContratoSituacaoID = ativo.ID, CanceladoMotivo = "Pedido do cliente" };

                new ContratoRepository(ctx).SalvarSituacao(exibido, cancelado.ID, new Usuario { Id = null, EmpresaID = e, EstabelecimentoID = estabelecimento.ID, GrupoPermissaoID = grupo.Id });

                var gravado = ctx.Contrato.AsNoTracking().Single(x => x.ID == contrato.ID);
                Assert.Equal(new object[] { cancelado.ID, true }, new object[] { gravado.ContratoSituacaoID, gravado.Cancelado });
            }
        }

        [Fact]
        public void SalvarSituacao_sem_situacao_de_encerramento_configurada_grava_a_situacao_pedida()
        {
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Sem Encerramento", "Cliente", out var pessoa);
                var e = estabelecimento.EmpresaID;
                var grupo = PagamentoRepositoryTests.Grupo(ctx, e, "/Contratos/Contrato/Editar");
                var ativo = ctx.ContratoSituacao.Add(new ContratoSituacao { EmpresaID = e, Nome = "Ativo", Tipo = 0 });
                ctx.ContratoSituacao.Add(new ContratoSituacao { EmpresaID = e, Nome = "Cancelado", Tipo = 1 });
                var suspenso = ctx.ContratoSituacao.Add(new ContratoSituacao { EmpresaID = e, Nome = "Suspenso", Tipo = 3 });
                ctx.SaveChanges();
                var contrato = ctx.Contrato.Add(new Contrato { EmpresaID = e, EstabelecimentoID = estabelecimento.ID, Inicio = DateTime.Today, ContratoSituacaoID = ativo.ID, PessoaID = pessoa.ID });
                ctx.SaveChanges();

                new ContratoRepository(ctx).SalvarSituacao(new Contrato { ID = contrato.ID, EmpresaID = e, ContratoSituacaoID = ativo.ID }, suspenso.ID,
                    new Usuario { Id = null, EmpresaID = e, EstabelecimentoID = estabelecimento.ID, GrupoPermissaoID = grupo.Id });

                Assert.Equal(suspenso.ID, ctx.Contrato.AsNoTracking().Single(x => x.ID == contrato.ID).ContratoSituacaoID);
            }
        }
    }
}
