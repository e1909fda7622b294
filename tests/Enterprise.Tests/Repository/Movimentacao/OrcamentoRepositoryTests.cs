/*
 * Integration tests that edit an open quote through OrcamentoRepository.Salvar. Orcamento saves a
 * company with price, unit, grid, sector and permission group. It also saves a product of the
 * given type with 10 in every grid cell and lot, and a quote with one line of 5 at 10. Edicao
 * builds the screen's version of that line. Each test saves the edit, then reads stock and quote
 * rows in a new context to check that only the difference between stored and edited rows moves
 * stock.
 */
using System;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Configuracao;
using Models.dbo;
using Models.Estoque;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Movimentacao;
using Xunit;
using ProdutoTipo = Enumerador.Movimentacao.ProdutoTipo;

namespace Enterprise.Tests.Repository.Movimentacao
{
    /// <summary>Editing an open quote (Salvar with the quote's ID) on the tests' database.</summary>
    [Collection("TillDatabase")]
    public class OrcamentoRepositoryTests
    {
        public OrcamentoRepositoryTests(EntitiesDatabase database) { }

        /// <summary>
        /// Orcamento sets these fields, and Edicao and the tests read them. xUnit builds a new
        /// instance per test, so they never carry over.
        /// </summary>
        readonly Usuario usuario = new Usuario { Email = "vendedor@orcamento.example" };
        Orcamento gravado;
        Item produto;
        GradeItem linha, p, m, g;

        /// <summary>A quote holding one line of 5 of a product of the given type, priced 10, that the user may edit.</summary>
        void Orcamento(ProdutoTipo tipo, Action<OrcamentoItem> linhaGravada)
        {
            using (var ctx = new EntitiesContext())
            {
                var empresa = ctx.Empresa.Add(new Empresa { Nome = "Empresa do orçamento" });
                // The company is saved first so its ID exists for the rows below.
                ctx.SaveChanges();
                var loja = ctx.Estabelecimento.Add(new Estabelecimento { Nome = "Loja", EmpresaID = empresa.ID });
                var cliente = ctx.Pessoa.Add(new Pessoa { Nome = "Cliente", EmpresaID = empresa.ID });
                var preco = ctx.Preco.Add(new Preco { Nome = "Varejo", EmpresaID = empresa.ID, Tipo = 1 });
                var medida = ctx.Medida.Add(new Medida { Nome = "Unidade", Sigla = "UN", EmpresaID = empresa.ID });
                var grade = ctx.Grade.Add(new Grade { Nome = "Tamanhos", EmpresaID = empresa.ID });
                // The first grid entry serves as the row (linha), and the other three become
                // columns P, M and G, matched by position below.
                foreach (var nome in new[] { "Cor", "P", "M", "G" }) grade.GradeItem.Add(new GradeItem { Nome = nome });
                var grupo = PagamentoRepositoryTests.Grupo(ctx, empresa.ID, "/Movimentacao/Orcamento/Editar");
                ctx.PainelControle.Add(new PainelControle { EmpresaID = empresa.ID });
                ctx.SaveChanges();
                // The sector needs loja.ID, which exists only after the save above.
                var setor = ctx.Setor.Add(new Setor { Nome = "Loja", EmpresaID = empresa.ID, EstabelecimentoID = loja.ID });
                ctx.SaveChanges();
                var celulas = grade.GradeItem.ToList();
                linha = celulas[0]; p = celulas[1]; m = celulas[2]; g = celulas[3];

                produto = new Item { Nome = "Camiseta", EmpresaID = empresa.ID, BemEstabelecimentoID = loja.ID, Tipo = 1, ProdutoTipo = (byte)tipo };
                produto.ItemPreco.Add(new ItemPreco { PrecoID = preco.ID, Preco = 10 });
                produto.ItemMedida.Add(new ItemMedida { MedidaID = medida.ID, Principal = true, Fator = 1 });
                produto.ItemSetorSaida.Add(new ItemSetorSaida { EstabelecimentoID = loja.ID, SetorID = setor.ID });
                // Every grid cell and every lot starts with 10. These rows are saved directly, so
                // the stored quote line has not reduced them.
                foreach (var coluna in new[] { p, m, g })
                    produto.ItemGrade.Add(new ItemGrade { LinhaID = linha.ID, ColunaID = coluna.ID, EstabelecimentoID = loja.ID, SetorID = setor.ID, Qtde = 10 });
                foreach (var lote in new[] { "A", "B" })
                    produto.ItemLote.Add(new ItemLote { Lote = lote, Fabricacao = "2026", EstabelecimentoID = loja.ID, SetorID = setor.ID, Qtde = 10 });
                ctx.Item.Add(produto);

                // The line is 5 at 10 = 50. linhaGravada adds its grid or lot rows before saving.
                var orcamentoItem = new OrcamentoItem { Item = produto, Sequencial = 1, Codigo = "1", Qde = 5, Valor = 10, SubTotal = 50, ValorTotal = 50, MedidaID = medida.ID, SetorID = setor.ID };
                linhaGravada(orcamentoItem);
                gravado = new Orcamento { EmpresaID = empresa.ID, EstabelecimentoID = loja.ID, Situacao = (byte)global::Enumerador.Movimentacao.OrcamentoSituacao.Aberta, Codigo = "1",
                    PrecoID = preco.ID, PessoaID = cliente.ID, VendedorID = cliente.ID, Validade = DateTime.Today.AddDays(10), SubTotal = 50, Total = 50 };
                gravado.OrcamentoItem.Add(orcamentoItem);
                ctx.Orcamento.Add(gravado);
                ctx.SaveChanges();
                // The user takes the company, store and edit-permission group only after the save
                // has set their IDs.
                usuario.EmpresaID = empresa.ID; usuario.EstabelecimentoID = loja.ID; usuario.GrupoPermissaoID = grupo.Id;
            }
        }

        /// <summary>The quote as the screen sends it back: its line with the given rows.</summary>
        Orcamento Edicao(Action<OrcamentoItem> linhaEditada)
        {
            // The same line ID makes Salvar update the stored line. Acrescimo 1 and Desconto 2 are
            // expected to give ValorTotal 50 + 1 − 2 = 49.
            var orcamentoItem = new OrcamentoItem { ID = gravado.OrcamentoItem.Single().ID, ItemID = produto.ID, Qde = 5, Valor = 10, Acrescimo = 1, Desconto = 2 };
            linhaEditada(orcamentoItem);
            // Only header fields are sent; there is no Codigo and no totals.
            var edicao = new Orcamento { ID = gravado.ID, EstabelecimentoID = gravado.EstabelecimentoID, PrecoID = gravado.PrecoID, PessoaID = gravado.PessoaID,
                VendedorID = gravado.VendedorID, Validade = gravado.Validade };
            edicao.OrcamentoItem.Add(orcamentoItem);
            return edicao;
        }

        [Fact]
        public void Editar_a_grade_devolve_a_celula_tirada_baixa_a_nova_e_grava_acrescimo_desconto_e_totais()
        {
            Orcamento(ProdutoTipo.Grade, i =>
            {
                i.OrcamentoItemGrade.Add(new OrcamentoItemGrade { LinhaID = linha.ID, ColunaID = p.ID, Qtde = 2 });
                i.OrcamentoItemGrade.Add(new OrcamentoItemGrade { LinhaID = linha.ID, ColunaID = m.ID, Qtde = 3 });
            });
            // P goes from 2 to 4, M is taken out, G comes in with 1.
            var edicao = Edicao(i =>
            {
                i.OrcamentoItemGrade.Add(new OrcamentoItemGrade { LinhaID = linha.ID, ColunaID = p.ID, Qtde = 4 });
                i.OrcamentoItemGrade.Add(new OrcamentoItemGrade { LinhaID = linha.ID, ColunaID = g.ID, Qtde = 1 });
            });

            using (var ctx = new EntitiesContext())
                new OrcamentoRepository(ctx).Salvar(edicao, usuario);

            using (var ctx = new EntitiesContext())
            {
                // P: 10 − (4 − 2) = 8. M is taken out: 10 + 3 = 13. G: 10 − 1 = 9.
                Assert.Equal(new[] { 8m, 13m, 9m }, new[] { p, m, g }.Select(c => ctx.ItemGrade.Single(x => x.ItemID == produto.ID && x.ColunaID == c.ID).Qtde));
                var item = ctx.OrcamentoItem.Single(x => x.OrcamentoID == gravado.ID);
                // The rows left are P with 4 and G with 1; M's row is gone.
                Assert.Equal(new[] { 4m, 1m }, item.OrcamentoItemGrade.OrderBy(x => x.ColunaID).Select(x => x.Qtde));
                Assert.Equal(new[] { 1m, 2m, 49m }, new[] { item.Acrescimo, item.Desconto, item.ValorTotal });
                // SubTotal stays 5 × 10 = 50.
                Assert.Equal(50m, ctx.Orcamento.Find(gravado.ID).SubTotal);
            }
        }

        [Fact]
        public void Editar_os_lotes_grava_a_quantidade_e_o_lote_novo_e_salvar_de_novo_nao_mexe_no_estoque()
        {
            Orcamento(ProdutoTipo.Lote, i => i.OrcamentoItemLote.Add(new OrcamentoItemLote { Lote = "A", Fabricacao = "2026", Qtde = 5 }));
            // Lot A goes from 5 to 3 and lot B comes in with 2; the screen sends back the IDs of the rows it loaded.
            for (int vez = 0; vez < 2; vez++)
                using (var ctx = new EntitiesContext())
                {
                    // On the first pass only A is stored, so B is sent with ID 0 and added. On the
                    // second pass both IDs are sent and both rows are updated.
                    var ids = ctx.OrcamentoItemLote.Where(x => x.OrcamentoItem.OrcamentoID == gravado.ID).ToDictionary(x => x.Lote, x => x.ID);
                    new OrcamentoRepository(ctx).Salvar(Edicao(i =>
                    {
                        foreach (var lote in new[] { new { Lote = "A", Qtde = 3m }, new { Lote = "B", Qtde = 2m } })
                            i.OrcamentoItemLote.Add(new OrcamentoItemLote { ID = ids.ContainsKey(lote.Lote) ? ids[lote.Lote] : 0, Lote = lote.Lote, Fabricacao = "2026", Qtde = lote.Qtde, OrcamentoItem = i });
                    }), usuario);
                }

            using (var ctx = new EntitiesContext())
            {
                // A: 10 + (5 − 3) = 12 after both saves, so the second save moved no stock.
                Assert.Equal(12m, ctx.ItemLote.Single(x => x.ItemID == produto.ID && x.Lote == "A").Qtde);
                // The formatting runs in memory after ToList. Expected rows are A 3 and B 2, with
                // no second B from the repeated save.
                Assert.Equal(new[] { "A 3", "B 2" }, ctx.OrcamentoItemLote.Where(x => x.OrcamentoItem.OrcamentoID == gravado.ID).OrderBy(x => x.Lote).ToList().Select(x => x.Lote + " " + x.Qtde.ToString("0")));
                // The repeated save still leaves a single quote line.
                Assert.Single(ctx.OrcamentoItem.Where(x => x.OrcamentoID == gravado.ID));
            }
        }
    }
}
