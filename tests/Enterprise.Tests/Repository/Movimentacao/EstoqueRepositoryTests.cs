/*
 * Unit tests for EstoqueRepository that work on in-memory objects. Each test builds items,
 * movement lines and balances, calls one repository method, and checks the returned result or the
 * ItemEstoque rows the call left on the item. Helpers make products with optional composition,
 * movement lines keyed by item, sector, lot and grid cell, queried balances for item 1, and stock
 * movements in sector 1. The expected numbers trace how lines are grouped, how a balance is
 * matched to its lot or grid cell, how kits are expanded, and how an edit applies only the
 * difference between the old and new quantity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Enumerador.Movimentacao;
using Models;
using Models.Movimentacao;
using Repository.Estoque;
using Repository.Movimentacao;
using ViewModels.Estoque;
using Xunit;

namespace Enterprise.Tests.Repository.Movimentacao
{
    public class EstoqueRepositoryTests
    {
        /// <summary>
        /// Each call builds a new repository over its own context.
        /// </summary>
        private static EstoqueRepository Repositorio()
        {
            return new EstoqueRepository(new EntitiesContext("Host=sem-banco"));
        }

        /// <summary>
        /// Each composition entry sets both ProdutoID and the Produto object, so a component's own
        /// composition and ItemEstoque can be reached from the kit.
        /// </summary>
        private static Item Produto(long id, ProdutoTipoEnum tipo, params (Item produto, decimal qtde)[] composicao)
        {
            var item = new Item { ID = id, Nome = "P" + id, Tipo = (byte)ItemTipo.Produto, ProdutoTipo = (byte)tipo };
            foreach (var c in composicao)
                item.ItemComposicao.Add(new ItemComposicao { ProdutoID = c.produto.ID, Produto = c.produto, Qtde = c.qtde });
            return item;
        }

        private static AtualizaEstoqueParametroViewModel Linha(long itemId, decimal qtde, long setorId = 1, string lote = null, int? linha = null, int? coluna = null)
        {
            return new AtualizaEstoqueParametroViewModel { ItemId = itemId, ItemNome = "P" + itemId, SetorId = setorId, Qtde = qtde, Lote = lote, LinhaId = linha, ColunaId = coluna };
        }

        /// <summary>
        /// Every balance belongs to ItemID 1; only the lot and grid cell vary.
        /// </summary>
        private static ConsultaEstoqueViewModel Saldo(decimal qtde, string lote = null, int? linha = null, int? coluna = null)
        {
            return new ConsultaEstoqueViewModel { ItemID = 1, Quantidade = qtde, Lote = lote, LinhaId = linha, ColunaId = coluna };
        }

        /// <summary>
        /// Defaults to sector 1 and a new record. QtdeVelho is the quantity the record held before
        /// an edit.
        /// </summary>
        private static AtualizaEstoqueProdutoParametroViewModel Movimento(short natureza, decimal novo, decimal velho = 0, bool novoRegistro = true, bool venderSemEstoque = false)
        {
            return new AtualizaEstoqueProdutoParametroViewModel { SetorId = 1, Natureza = natureza, QtdeNovo = novo, QtdeVelho = velho, NovoRegistro = novoRegistro, VenderSemEstoque = venderSemEstoque };
        }

        [Fact]
        public void ValidaEstoqueItens_soma_por_item_setor_lote_e_celula_da_grade()
        {
            // Expected grouping: the two plain lines merge to 2 + 3 = 5. Lot L1 (1), sector 2 (4),
            // cell 1/2 (1 + 6 = 7) and cell 1/3 (1) each stay apart, giving five lines in all.
            var r = Repositorio().ValidaEstoqueItens(new List<AtualizaEstoqueParametroViewModel>
            {
                Linha(1, 2), Linha(1, 3), Linha(1, 1, lote: "L1"), Linha(1, 4, setorId: 2),
                Linha(1, 1, linha: 1, coluna: 2), Linha(1, 1, linha: 1, coluna: 3), Linha(1, 6, linha: 1, coluna: 2)
            });

            Assert.Equal(5, r.Count);
            Assert.Equal(5m, r.Single(x => x.SetorId == 1 && x.Lote == null && x.LinhaId == null).Qtde);
            Assert.Equal(7m, r.Single(x => x.ColunaId == 2).Qtde);
            Assert.Equal(1m, r.Single(x => x.Lote == "L1").Qtde);
        }

        [Fact]
        public void ValidaEstoque_lote_confere_so_o_saldo_do_proprio_lote()
        {
            // Lot L1 holds 5, so asking for 6 fails and asking for 5 passes. L2's 10 is never
            // counted toward L1.
            var estoque = new List<ConsultaEstoqueViewModel> { Saldo(5, lote: "L1"), Saldo(10, lote: "L2") };

            var falta = Repositorio().ValidaEstoque(new List<AtualizaEstoqueParametroViewModel> { Linha(1, 6, lote: "L1") }, estoque);
            var cabe = Repositorio().ValidaEstoque(new List<AtualizaEstoqueParametroViewModel> { Linha(1, 5, lote: "L1") }, estoque);

            Assert.False(falta.Success);
            Assert.Contains("insuficiente", falta.Message);
            Assert.True(cabe.Success);
        }

        [Fact]
        public void ValidaEstoque_grade_confere_so_a_celula_linha_coluna()
        {
            // Cell 1/2 holds 2, so asking for 3 there fails even though cell 1/3 holds 10.
            var estoque = new List<ConsultaEstoqueViewModel> { Saldo(2, linha: 1, coluna: 2), Saldo(10, linha: 1, coluna: 3) };

            var r = Repositorio().ValidaEstoque(new List<AtualizaEstoqueParametroViewModel> { Linha(1, 3, linha: 1, coluna: 2) }, estoque);

            Assert.False(r.Success);
            Assert.Contains("insuficiente", r.Message);
        }

        [Fact]
        public void ValidaEstoque_item_simples_soma_as_linhas_do_item_e_ignora_outros_itens()
        {
            // The two plain balances add up to 5. Lines of 3 + 3 = 6 fail and lines of 2 + 3 = 5
            // pass. The line of 100 for item 2 does not count against item 1's balance.
            var estoque = new List<ConsultaEstoqueViewModel> { Saldo(2), Saldo(3) };

            var falta = Repositorio().ValidaEstoque(new List<AtualizaEstoqueParametroViewModel> { Linha(1, 3), Linha(1, 3) }, estoque);
            var cabe = Repositorio().ValidaEstoque(new List<AtualizaEstoqueParametroViewModel> { Linha(1, 2), Linha(1, 3), Linha(2, 100) }, estoque);

            Assert.False(falta.Success);
            Assert.True(cabe.Success);
        }

        [Fact]
        public void ValidaEstoque_sem_saldo_consultado_falha()
        {
            var produtos = new List<AtualizaEstoqueParametroViewModel> { Linha(1, 1) };

            // Both an empty list and a null balance list fail the check.
            Assert.False(Repositorio().ValidaEstoque(produtos, new List<ConsultaEstoqueViewModel>()).Success);
            Assert.False(Repositorio().ValidaEstoque(produtos, null).Success);
        }

        [Fact]
        public void EntraEmProdutoComposicaoKit_expande_ate_tres_niveis_multiplicando_as_quantidades()
        {
            // Tree for 2 kits in sector 7: kit 30 = a×3 + s1×3; s1 (a service) = k2×4 + b×2; k2 =
            // p×5 + k3×1; k3 = item 14×9. Quantities multiply downward: a 2×3 = 6, s1 6, k2 6×4 =
            // 24, p 24×5 = 120, k3 24×1 = 24, b 6×2 = 12.
            var a = Produto(10, ProdutoTipoEnum.Produto);
            var b = Produto(11, ProdutoTipoEnum.Produto);
            var p = Produto(12, ProdutoTipoEnum.Produto);
            var k3 = Produto(13, ProdutoTipoEnum.Kit, (Produto(14, ProdutoTipoEnum.Produto), 9));
            var k2 = Produto(20, ProdutoTipoEnum.Kit, (p, 5), (k3, 1));
            var s1 = Produto(21, ProdutoTipoEnum.Servico, (k2, 4), (b, 2));
            var kit = Produto(30, ProdutoTipoEnum.Kit, (a, 3), (s1, 3));
            var linhas = new List<AtualizaEstoqueParametroViewModel>();

            Repositorio().EntraEmProdutoComposicaoKit(ref linhas, 7, 2, kit);

            // k3 sits at the fourth level, so it is listed as item 13 itself and item 14 never
            // appears. Lines follow depth-first composition order, and kit, s1 and k2 are not
            // listed themselves.
            Assert.Equal(new long[] { 10, 12, 13, 11 }, linhas.Select(x => x.ItemId));
            Assert.Equal(new[] { 6m, 120m, 24m, 12m }, linhas.Select(x => x.Qtde));
            Assert.All(linhas, x => Assert.Equal(7, x.SetorId));
        }

        [Fact]
        public void AtualizaEstoqueProduto_primeira_saida_cria_saldo_negativo_e_entrada_soma()
        {
            var produto = Produto(1, ProdutoTipoEnum.Produto);
            var repositorio = Repositorio();

            // No row exists yet, so the first exit creates a sector 1 row at −2. The later entry
            // of 5 brings it to 3 in both Qtde and Qtde1.
            Assert.True(repositorio.AtualizaEstoqueProduto(Movimento(PEstoqueNatureza.Saida, 2), produto).Success);
            Assert.Equal(-2m, produto.ItemEstoque.Single().Qtde);

            repositorio.AtualizaEstoqueProduto(Movimento(PEstoqueNatureza.Entrada, 5), produto);
            var saldo = produto.ItemEstoque.Single();
            Assert.Equal(3m, saldo.Qtde);
            Assert.Equal(3m, saldo.Qtde1);
            Assert.Equal(1, saldo.SetorID);
        }

        [Fact]
        public void AtualizaEstoqueProduto_kit_baixa_cada_componente_pela_quantidade_da_composicao()
        {
            var componente = Produto(2, ProdutoTipoEnum.Produto);
            var kit = Produto(1, ProdutoTipoEnum.Kit, (componente, 3));

            // Selling 2 kits with 3 components each takes 2 × 3 = 6 from the component, leaving it
            // at −6. The kit itself gets no row.
            var r = Repositorio().AtualizaEstoqueProduto(Movimento(PEstoqueNatureza.Saida, 2), kit);

            Assert.True(r.Success);
            Assert.Empty(kit.ItemEstoque);
            Assert.Equal(-6m, componente.ItemEstoque.Single().Qtde);
        }

        [Fact]
        public void AtualizaEstoqueProduto_edicao_devolve_a_diferenca_ou_recusa_saldo_negativo()
        {
            var produto = Produto(1, ProdutoTipoEnum.Produto);
            produto.ItemEstoque.Add(new ItemEstoque { SetorID = 1, Qtde = 1, Qtde1 = 1 });
            var repositorio = Repositorio();

            // Editing an exit from 10 to 7 gives back the difference of 3: 1 + 3 = 4.
            Assert.True(repositorio.AtualizaEstoqueProduto(Movimento(PEstoqueNatureza.Saida, 7, 10, novoRegistro: false), produto).Success);
            Assert.Equal(4m, produto.ItemEstoque.Single().Qtde);

            // Editing from 7 to 12 needs 5 more, but only 4 is in stock, so the edit is refused.
            var r = repositorio.AtualizaEstoqueProduto(Movimento(PEstoqueNatureza.Saida, 12, 7, novoRegistro: false), produto);
            Assert.False(r.Success);
            Assert.Contains("sem estoque", r.Message);

            var semSetor = Produto(2, ProdutoTipoEnum.Produto);
            // An edit on an item with no row in the sector fails and leaves no row behind, unlike
            // the first-exit case above.
            Assert.False(repositorio.AtualizaEstoqueProduto(Movimento(PEstoqueNatureza.Saida, 2, 1, novoRegistro: false), semSetor).Success);
            Assert.Empty(semSetor.ItemEstoque);
        }

        [Fact]
        public void AtualizaEstoqueProduto_grade_e_lote_nao_tocam_o_saldo()
        {
            var grade = Produto(1, ProdutoTipoEnum.Grade);
            var lote = Produto(2, ProdutoTipoEnum.Lote);
            var repositorio = Repositorio();

            // Grid and lot products succeed without any ItemEstoque row being added. An edit of a
            // lot product returns a message that mentions the lot.
            Assert.True(repositorio.AtualizaEstoqueProduto(Movimento(PEstoqueNatureza.Saida, 2), grade).Success);
            Assert.True(repositorio.AtualizaEstoqueProduto(Movimento(PEstoqueNatureza.Saida, 2), lote).Success);
            Assert.Empty(grade.ItemEstoque);
            Assert.Empty(lote.ItemEstoque);
            Assert.Contains("lote", repositorio.AtualizaEstoqueProduto(Movimento(PEstoqueNatureza.Saida, 2, 1, novoRegistro: false), lote).Message);
        }

        [Fact]
        public void SomenteIds_deixa_so_numeros_para_o_IN_do_filtro()
        {
            // The method is private and static, so the test reaches it through reflection.
            var somenteIds = typeof(EstoqueRepository).GetMethod("SomenteIds", BindingFlags.NonPublic | BindingFlags.Static);

            // Non-numeric entries are dropped and numeric ones kept, so "3, x,7" gives "3,7".
            Assert.Equal("3,7", somenteIds.Invoke(null, new object[] { "3, x,7" }));
            // A string that is not a comma-separated list of numbers leaves nothing, and the
            // result is "0".
            Assert.Equal("0", somenteIds.Invoke(null, new object[] { "1;DROP TABLE Item" }));
        }
    }
}
