/*
 * Tests that saving a return with a reason that has a destination takes stock out of the sector
 * each item was sold from. A store gets three sectors, Loja, Depósito and Avarias. A sale gets one
 * item from Loja and one from Depósito. A return reason with Destino set points to Avarias. A
 * TrocaDevolucao then returns one unit of each item. After Salvar, the company's stock exit rows,
 * ordered by item, must come from Loja and then Depósito and never from Avarias.
 */
using System;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Estoque;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Movimentacao;
using Xunit;

namespace Enterprise.Tests.Repository.Movimentacao
{
    [Collection("TillDatabase")]
    public class TrocaDevolucaoRepositoryTests
    {
        public TrocaDevolucaoRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Salvar_com_motivo_de_destino_transfere_cada_item_do_setor_de_onde_saiu()
        {
            using (var ctx = new EntitiesContext())
            {
                // The Matriz helper from PagamentoRepositoryTests returns the establishment and,
                // through out, the customer.
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Troca", "Cliente", out var pessoa);
                var empresaId = estabelecimento.EmpresaID;
                // Each sector is added to the context for this company and establishment; the IDs
                // come with the next SaveChanges.
                Func<string, Setor> setor = nome => ctx.Setor.Add(new Setor { Nome = nome, EmpresaID = empresaId, EstabelecimentoID = estabelecimento.ID });
                var (loja, deposito, avarias) = (setor("Loja"), setor("Depósito"), setor("Avarias"));
                var movimento = ctx.Movimento.Add(new Movimento { EmpresaID = empresaId, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, Emissao = DateTime.Now });
                var motivo = ctx.TrocaDevolucaoMotivo.Add(new TrocaDevolucaoMotivo { EmpresaID = empresaId, Nome = "Avaria", Destino = true });
                // The sector IDs only exist after this save, so the reason's destination is set
                // afterwards and reaches the database with the next save in the loop.
                ctx.SaveChanges();
                motivo.DestinoEstabelecimentoID = estabelecimento.ID;
                motivo.DestinoSetorID = avarias.ID;
                var troca = new TrocaDevolucao { EmpresaID = empresaId, EstabelecimentoID = estabelecimento.ID, MovimentoID = movimento.ID, PessoaID = pessoa.ID, Emissao = DateTime.Now, TrocaDevolucaoMotivoID = motivo.ID };
                foreach (var origem in new[] { loja, deposito })
                {
                    var item = ctx.Item.Add(new Item { EmpresaID = empresaId, Nome = "Produto " + origem.Nome });
                    var vendido = new MovimentoItem { GUID = Guid.NewGuid(), Item = item, SetorID = origem.ID, Qde = 1, Valor = 10, Fator = 1 };
                    movimento.MovimentoItem.Add(vendido);
                    // The save runs inside the loop because the returned item needs the sold
                    // line's ID as MovimentoItemID.
                    ctx.SaveChanges();
                    // Each item is returned in full, one unit of one sold.
                    troca.TrocaDevolucaoItem.Add(new TrocaDevolucaoItem { ItemID = item.ID, MovimentoItemID = vendido.ID, Qtde = 1, QtdeDevolver = 1, Valor = 10 });
                }
                // The user is built in memory only, to carry the company, establishment and person
                // to the repository.
                var usuario = new Usuario { EmpresaID = empresaId, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID, Pessoa = pessoa };

                var resultado = new TrocaDevolucaoRepository(ctx).Salvar(troca, usuario, false, true);

                Assert.True(resultado.Success, resultado.Message);
                // AsNoTracking reads the stored stock rows. The Loja item is inserted first, so
                // with rising IDs its exit sorts first.
                var saidas = ctx.Estoque.AsNoTracking().Where(e => e.EmpresaID == empresaId && e.Natureza == (short)global::Enumerador.Movimentacao.MovimentoNatureza.Saida)
                    .OrderBy(e => e.ItemID).Select(e => e.SetorID).ToArray();
                // The expected sectors are the two the items were sold from; an exit from Avarias
                // would fail this check.
                Assert.Equal(new[] { loja.ID, deposito.ID }, saidas);
            }
        }
    }
}
