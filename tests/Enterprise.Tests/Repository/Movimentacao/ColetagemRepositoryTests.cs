/*
 * Integration tests for ColetagemRepository on the shared test database. A helper stores a
 * collection holding one product and one stored additional record. Each test sends the repository
 * a thin model that carries IDs and new quantities, then reads the saved ColetagemItem back
 * without tracking. The expected values show Realizado as entry plus stored additionals minus
 * returns, and CustoTotal as Realizado times the unit cost.
 */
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
    /// <summary>
    /// Tests in the "TillDatabase" collection share one EntitiesDatabase fixture, and xUnit runs
    /// them one after another, so they do not race on the same database.
    /// </summary>
    [Collection("TillDatabase")]
    public class ColetagemRepositoryTests
    {
        public ColetagemRepositoryTests(EntitiesDatabase database) { }

        /// <summary>
        /// A collection of one product with an entry of 10 at cost 2, whose stored additional records hold
        /// adicional (counted in the item), saved in a new company with the user that has the right chave.
        /// </summary>
        static Coletagem ColetagemGravada(string loja, decimal adicional, string chave, out Usuario usuario)
        {
            // Everything is saved in this one context, which is disposed on return. The returned
            // Coletagem and its item keep the IDs that SaveChanges set, and the tests build their
            // models from those IDs.
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, loja, "Coletor", out var coletor);
                var produto = ctx.Item.Add(new Item { EmpresaID = estabelecimento.EmpresaID, Codigo = "P1", Nome = "Produto" });
                // The product is saved first so that produto.ID exists for the ColetagemAdicional
                // row, which takes ItemID by value and not through a navigation.
                ctx.SaveChanges();
                var coletagem = new Coletagem { EmpresaID = estabelecimento.EmpresaID, EstabelecimentoID = estabelecimento.ID, Inicio = new DateTime(2026, 3, 10), Responsavel = coletor, ItemFinal = produto };
                // The item's Adicional equals the stored record's quantity, so the item already
                // counts it. For example, entry 10 with adicional 5 holds 5 before any call.
                coletagem.ColetagemItem.Add(new ColetagemItem { Item = produto, Entrada = 10m, Adicional = adicional, Custo = 2m });
                coletagem.ColetagemAdicional.Add(new ColetagemAdicional { ItemID = produto.ID, ResponsavelID = coletor.ID, Quantidade = adicional });
                ctx.Coletagem.Add(coletagem);
                var grupo = PagamentoRepositoryTests.Grupo(ctx, estabelecimento.EmpresaID, chave);
                ctx.SaveChanges();
                // The user is built in memory and never saved. It carries the company, the
                // collector's person ID and the group that holds the permission chave.
                usuario = new Usuario { EmpresaID = estabelecimento.EmpresaID, PessoaID = coletor.ID, GrupoPermissaoID = grupo.Id };
                return coletagem;
            }
        }

        [Fact]
        public void Adicional_soma_ao_item_so_a_quantidade_nova()
        {
            // A first additional of 5 is already stored and counted in the item.
            var coletagem = ColetagemGravada("Loja Coletagem Adicional", 5m, "/Movimentacao/Coletagem/Adicional", out var usuario);
            var item = coletagem.ColetagemItem.Single();
            // The model repeats only the collection, item and product IDs. The expected values
            // therefore come from the database: 5 stored plus 3 new gives Adicional 8, and
            // Realizado 10 + 8 = 18.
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
        public void Adicional_de_produto_fora_da_lista_cria_o_item_com_realizado_e_custo_da_quantidade()
        {
            var coletagem = ColetagemGravada("Loja Coletagem Produto Novo", 0m, "/Movimentacao/Coletagem/Adicional", out var usuario);
            Item novo;
            using (var ctx = new EntitiesContext())
            {
                // The new product costs 4, and the test expects the created ColetagemItem to take
                // that as its unit cost.
                novo = ctx.Item.Add(new Item { EmpresaID = usuario.EmpresaID, Codigo = "P2", Nome = "Produto novo", CustoTotal = 4m });
                ctx.SaveChanges();
            }
            // Two records of 2 and 3 for a product the collection does not hold yet.
            var modelo = new Coletagem { ID = coletagem.ID };
            modelo.ColetagemAdicional.Add(new ColetagemAdicional { ItemID = novo.ID, Quantidade = 2m });
            modelo.ColetagemAdicional.Add(new ColetagemAdicional { ItemID = novo.ID, Quantidade = 3m });

            using (var ctx = new EntitiesContext())
            {
                var resultado = new ColetagemRepository(ctx).Adicional(modelo, usuario);

                Assert.True(resultado.Success, resultado.Message);
                // Expected: Adicional 2 + 3 = 5; Realizado 5, since the new item has no entry;
                // CustoTotal 5 × 4 = 20.
                var gravado = ctx.ColetagemItem.AsNoTracking().Single(x => x.ColetagemID == coletagem.ID && x.ItemID == novo.ID);
                Assert.Equal(new[] { 5m, 5m, 20m }, new[] { gravado.Adicional, gravado.Realizado, gravado.CustoTotal });
            }
        }

        [Fact]
        public void Devolucao_calcula_o_realizado_com_o_adicional_dos_registros_gravados()
        {
            var coletagem = ColetagemGravada("Loja Coletagem", 3m, "/Movimentacao/Coletagem/Devolucao", out var usuario);
            // The screen sends the item with a stale Adicional of 0.
            var item = coletagem.ColetagemItem.Single();
            var modelo = new Coletagem { ID = coletagem.ID };
            modelo.ColetagemItem.Add(new ColetagemItem { ID = item.ID, ItemID = item.ItemID, Adicional = 0m, Devolucao = 1m });

            using (var ctx = new EntitiesContext())
            {
                var resultado = new ColetagemRepository(ctx).Devolucao(modelo, usuario);

                Assert.True(resultado.Success, resultado.Message);
                var gravado = ctx.ColetagemItem.AsNoTracking().Single(x => x.ID == item.ID);
                // 10 entry + 3 stored additional − 1 returned = 12. Using the sent Adicional of 0
                // would give 9.
                Assert.Equal(12m, gravado.Realizado);
                // 12 × cost 2 = 24.
                Assert.Equal(24m, gravado.CustoTotal);
            }
        }
    }
}
