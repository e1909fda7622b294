using System;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Movimentacao;
using Xunit;

namespace Enterprise.Tests.Repository.Movimentacao
{
    [Collection("TillDatabase")]
    public class ColetagemRepositoryTests
    {
        public ColetagemRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Adicional_soma_ao_item_so_a_quantidade_nova()
        {
            Usuario usuario;
            Coletagem coletagem;
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Coletagem Adicional", "Coletor", out var coletor);
                var produto = ctx.Item.Add(new Item { EmpresaID = estabelecimento.EmpresaID, Codigo = "P1", Nome = "Produto" });
                ctx.SaveChanges();
                // A first additional of 5 is already stored and counted in the item.
                coletagem = new Coletagem { EmpresaID = estabelecimento.EmpresaID, EstabelecimentoID = estabelecimento.ID, Inicio = new DateTime(2026, 3, 10), Responsavel = coletor, ItemFinal = produto };
                coletagem.ColetagemItem.Add(new ColetagemItem { Item = produto, Entrada = 10m, Adicional = 5m, Custo = 2m });
                coletagem.ColetagemAdicional.Add(new ColetagemAdicional { ItemID = produto.ID, ResponsavelID = coletor.ID, Quantidade = 5m });
                ctx.Coletagem.Add(coletagem);
                var grupo = PagamentoRepositoryTests.Grupo(ctx, estabelecimento.EmpresaID, "/Movimentacao/Coletagem/Adicional");
                ctx.SaveChanges();
                usuario = new Usuario { EmpresaID = estabelecimento.EmpresaID, PessoaID = coletor.ID, GrupoPermissaoID = grupo.Id };
            }
            var item = coletagem.ColetagemItem.Single();
            var modelo = new Coletagem { ID = coletagem.ID };
            modelo.ColetagemItem.Add(new ColetagemItem { ID = item.ID, ItemID = item.ItemID });
            modelo.ColetagemAdicional.Add(new ColetagemAdicional { ItemID = item.ItemID, Quantidade = 3m });

            using (var ctx = new EntitiesContext())
            {
                var resultado = new ColetagemRepository(ctx).Adicional(modelo, usuario);

                Assert.True(resultado.Success, resultado.Message);
                var gravado = ctx.ColetagemItem.AsNoTracking().Single(x => x.ID == item.ID);
                Assert.Equal(new[] { 8m, 18m }, new[] { gravado.Adicional, gravado.Realizado });
            }
        }

        [Fact]
        public void Devolucao_calcula_o_realizado_com_o_adicional_dos_registros_gravados()
        {
            Usuario usuario;
            Coletagem coletagem;
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Coletagem", "Coletor", out var coletor);
                var produto = ctx.Item.Add(new Item { EmpresaID = estabelecimento.EmpresaID, Codigo = "P1", Nome = "Produto" });
                ctx.SaveChanges();
                coletagem = new Coletagem { EmpresaID = estabelecimento.EmpresaID, EstabelecimentoID = estabelecimento.ID, Inicio = new DateTime(2026, 3, 10), Responsavel = coletor, ItemFinal = produto };
                coletagem.ColetagemItem.Add(new ColetagemItem { Item = produto, Entrada = 10m, Custo = 2m });
                coletagem.ColetagemAdicional.Add(new ColetagemAdicional { ItemID = produto.ID, ResponsavelID = coletor.ID, Quantidade = 3m });
                ctx.Coletagem.Add(coletagem);
                var grupo = PagamentoRepositoryTests.Grupo(ctx, estabelecimento.EmpresaID, "/Movimentacao/Coletagem/Devolucao");
                ctx.SaveChanges();
                usuario = new Usuario { EmpresaID = estabelecimento.EmpresaID, GrupoPermissaoID = grupo.Id };
            }
            // The screen sends the item with a stale Adicional of 0.
            var item = coletagem.ColetagemItem.Single();
            var modelo = new Coletagem { ID = coletagem.ID };
            modelo.ColetagemItem.Add(new ColetagemItem { ID = item.ID, ItemID = item.ItemID, Adicional = 0m, Devolucao = 1m });

            using (var ctx = new EntitiesContext())
            {
                var resultado = new ColetagemRepository(ctx).Devolucao(modelo, usuario);

                Assert.True(resultado.Success, resultado.Message);
                var gravado = ctx.ColetagemItem.AsNoTracking().Single(x => x.ID == item.ID);
                Assert.Equal(12m, gravado.Realizado);
                Assert.Equal(24m, gravado.CustoTotal);
            }
        }
    }
}
