/*
 * Tests for MovimentoRepository: stock on sales and edits, sale numbering, order production, and
 * receivable generation. Helpers build a sale with ID 5, customer 9 and a fixed emission time, and
 * payments whose type, term, paid flag and parcels vary. Some tests check only in-memory objects
 * and the context's Local sets. Others save records to the shared test database and read them
 * back. Private methods are reached by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using Enumerador.Financeiro;
using Enumerador.Movimentacao;
using Models;
using Models.dbo;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Movimentacao;
using Enterprise.Tests.TillDatabase;
using Xunit;

namespace Enterprise.Tests.Repository.Movimentacao
{
    /// <summary>GeraContasVendas adds the receivables to the context unsaved; the context needs the tests' database only to build its model.</summary>
    [Collection("TillDatabase")]
    public class MovimentoRepositoryTests
    {
        public MovimentoRepositoryTests(EntitiesDatabase database) { }

        /// <summary>
        /// A fixed emission time lets expected due and payment dates be written as Emissao plus
        /// months or days.
        /// </summary>
        private static readonly DateTime Emissao = new DateTime(2026, 3, 10, 14, 0, 0);

        private static MovimentoFormaPagamento Pagamento(decimal valor, FormaPagamentoTipo tipo, int? dias = null, bool pago = false, bool naoGerarConta = false, params decimal[] parcelas)
        {
            var pagamento = new MovimentoFormaPagamento
            {
                GUID = Guid.NewGuid(), Valor = valor, Pago = pago, NaoGerarConta = naoGerarConta,
                FormaPagamento = new FormaPagamento { Tipo = (byte)tipo, Dias = dias }
            };
            // Parcels are added last first, with Sequencia i + 1 and due dates i + 1 months after
            // emission. Output in the order 25, 35 therefore follows Sequencia, not insertion
            // order.
            for (int i = parcelas.Length - 1; i >= 0; i--)
                pagamento.MovimentoFormaPagamentoParcela.Add(new MovimentoFormaPagamentoParcela { Sequencia = (byte)(i + 1), Valor = parcelas[i], Vencimento = Emissao.AddMonths(i + 1) });
            return pagamento;
        }

        private static Movimento Venda(decimal total, params MovimentoFormaPagamento[] pagamentos)
        {
            // ID 5 and PessoaID 9 reappear as MovimentoID and PessoaID on the generated accounts.
            var venda = new Movimento { ID = 5, Codigo = "77", EmpresaID = 1, EstabelecimentoID = 2, PessoaID = 9, Total = total, Emissao = Emissao };
            foreach (var p in pagamentos)
                venda.MovimentoFormaPagamento.Add(p);
            return venda;
        }

        [Fact]
        public void SalvarVenda_de_kit_baixa_os_componentes_e_recusa_falta_de_estoque()
        {
            var context = new EntitiesContext();
            // The component has 10 in sector 3, and each kit takes 3.
            var componente = new Item { ID = 41, Nome = "Copo", Tipo = 1, ProdutoTipo = 1 };
            componente.ItemEstoque.Add(new ItemEstoque { SetorID = 3, Qtde = 10, Qtde1 = 10 });
            var kit = new Item { ID = 40, Nome = "Combo", Tipo = 1, ProdutoTipo = (byte)ProdutoTipoEnum.Kit };
            kit.ItemComposicao.Add(new ItemComposicao { ProdutoID = 41, Produto = componente, Qtde = 3 });
            Func<decimal, Movimento> venda = qtde =>
            {
                var v = Venda(50m, Pagamento(50m, FormaPagamentoTipo.Dinheiro));
                // ID 0 marks each built sale as new.
                v.ID = 0;
                v.MovimentoItem.Add(new MovimentoItem { ItemID = 40, Item = kit, Qde = qtde, SetorID = 3 });
                return v;
            };
            var usuario = new Usuario { EmpresaID = 1, EstabelecimentoID = 2 };
            var repositorio = new MovimentoRepository(context);

            var primeira = venda(2);
            // A sale of 2 kits takes 2 × 3 = 6, leaving 10 − 6 = 4. The sale is added to the
            // context and opened, its line is numbered 1, and its single payment totals 50.
            repositorio.SalvarVenda(primeira, usuario, true, true, false, false, false, null);

            Assert.Equal(4m, componente.ItemEstoque.Single().Qtde);
            Assert.Same(primeira, context.Movimento.Local.Single());
            Assert.Equal((byte)VendaSituacao.Aberta, primeira.Situacao);
            Assert.Equal(1, primeira.MovimentoItem.Single().Sequencial);
            Assert.Equal(50m, primeira.MovimentoFormaPagamento.Single().Total);

            // A second sale of 2 needs 6 but only 4 remain. It throws with the component's name,
            // and stock stays at 4.
            var falta = Assert.Throws<Exception>(() => repositorio.SalvarVenda(venda(2), usuario, true, true, false, false, false, null));
            Assert.Contains("Copo sem estoque", falta.Message);
            Assert.Equal(4m, componente.ItemEstoque.Single().Qtde);
        }

        [Fact]
        public void Edicao_que_aumenta_a_quantidade_sem_linha_de_estoque_cria_a_linha_com_a_diferenca_negativa()
        {
            // Private instance method, called through reflection.
            var atualiza = typeof(MovimentoRepository).GetMethod("AtualizaEstoqueDesativar", BindingFlags.NonPublic | BindingFlags.Instance);
            var repositorio = new MovimentoRepository(new EntitiesContext());
            var usuario = new Usuario { EmpresaID = 1, EstabelecimentoID = 2 };
            var componente = new Item { ID = 41, Nome = "Copo", Tipo = 1, ProdutoTipo = 1 };
            var kit = new Item { ID = 40, Nome = "Combo", Tipo = 1, ProdutoTipo = (byte)ProdutoTipoEnum.Kit };
            kit.ItemComposicao.Add(new ItemComposicao { ProdutoID = 41, Produto = componente, Qtde = 3 });
            var simples = new Item { ID = 42, Nome = "Prato", Tipo = 1, ProdutoTipo = 1 };

            // Each item saved with 2 is edited to 5, and no stock row exists in sector 3.
            foreach (var produto in new[] { kit, simples })
                atualiza.Invoke(repositorio, new object[] { false, 5m, new Movimento { EstabelecimentoID = 2 }, produto,
                    new MovimentoItem { ItemID = produto.ID, Qde = 5, SetorID = 3 }, new MovimentoItem { ItemID = produto.ID, Qde = 2, SetorID = 3 }, usuario, true });

            // Kit: the difference 5 − 2 = 3, times 3 per kit, gives −9 on a new component row.
            // Simple item: −3. Both Qtde and Qtde1 take the value.
            Assert.Equal(new[] { -9m, -9m }, new[] { componente.ItemEstoque.Single().Qtde, componente.ItemEstoque.Single().Qtde1 });
            Assert.Equal(new[] { -3m, -3m }, new[] { simples.ItemEstoque.Single().Qtde, simples.ItemEstoque.Single().Qtde1 });
        }

        [Fact]
        public void SalvarVenda_sem_codigo_numera_apos_o_maior_codigo_da_empresa()
        {
            using (var context = new EntitiesContext())
            {
                var empresa = new Empresa { Nome = "Loja dos códigos" };
                var loja = new Estabelecimento { Empresa = empresa, Nome = "Matriz" };
                var cliente = new Pessoa { Empresa = empresa, Nome = "Cliente" };
                context.Estabelecimento.Add(loja);
                context.Pessoa.Add(cliente);
                context.SaveChanges();
                // Existing codes are 9 and 10. Comparing them as text would pick 9 as the largest,
                // so the expected 11 shows they are compared as numbers.
                foreach (var codigo in new[] { "9", "10" })
                    context.Movimento.Add(new Movimento { Codigo = codigo, EmpresaID = empresa.ID, EstabelecimentoID = loja.ID, PessoaID = cliente.ID, Emissao = Emissao });
                context.SaveChanges();

                var venda = new Movimento { EmpresaID = empresa.ID, EstabelecimentoID = loja.ID, PessoaID = cliente.ID, Emissao = Emissao };
                // The sale is sent with no Codigo.
                new MovimentoRepository(context).SalvarVenda(venda, new Usuario { EmpresaID = empresa.ID, EstabelecimentoID = loja.ID }, false, false, false, false, false, null);

                Assert.Equal("11", venda.Codigo);
            }
        }

        [Fact]
        public void SalvarVenda_de_produto_simples_baixa_o_estoque_do_setor_e_recusa_falta()
        {
            var produto = new Item { ID = 42, Nome = "Suco", Tipo = 1, ProdutoTipo = (byte)ProdutoTipoEnum.Produto };
            // The product has 5 in sector 3.
            produto.ItemEstoque.Add(new ItemEstoque { SetorID = 3, Qtde = 5, Qtde1 = 5 });
            Func<decimal, Movimento> venda = qtde =>
            {
                var v = Venda(50m, Pagamento(50m, FormaPagamentoTipo.Dinheiro));
                v.ID = 0;
                v.MovimentoItem.Add(new MovimentoItem { ItemID = 42, Item = produto, Qde = qtde, SetorID = 3 });
                return v;
            };
            var usuario = new Usuario { EmpresaID = 1, EstabelecimentoID = 2 };
            var repositorio = new MovimentoRepository(new EntitiesContext());

            // 5 − 2 = 3 in both Qtde and Qtde1.
            repositorio.SalvarVenda(venda(2), usuario, true, true, false, false, false, null);
            Assert.Equal(new[] { 3m, 3m }, new[] { produto.ItemEstoque.Single().Qtde, produto.ItemEstoque.Single().Qtde1 });

            // 4 exceeds the 3 left, so the sale throws with the product's name and stock stays at
            // 3.
            var falta = Assert.Throws<Exception>(() => repositorio.SalvarVenda(venda(4), usuario, true, true, false, false, false, null));
            Assert.Contains("Suco sem estoque", falta.Message);
            Assert.Equal(3m, produto.ItemEstoque.Single().Qtde);
        }

        [Fact]
        public void IniciarProducaoEncomenda_grava_em_producao_no_pedido_do_marketplace_com_acompanhamento()
        {
            using (var context = new EntitiesContext())
            {
                var loja = Financeiro.PagamentoRepositoryTests.Matriz(context, "Loja das encomendas", "Cliente", out var cliente);
                var encomenda = context.Movimento.Add(new Movimento { EmpresaID = loja.EmpresaID, EstabelecimentoID = loja.ID, PessoaID = cliente.ID, Emissao = Emissao,
                    Situacao = (byte)VendaSituacao.Aberta, Status = (byte)EncomendaStatus.Pendente });
                var marketPlace = context.MarketPlace.Add(new MarketPlace { EmpresaID = loja.EmpresaID, EstabelecimentoID = loja.ID, Nome = "Loja virtual", AcompanhamentoWhatsapp = true });
                context.SaveChanges();
                // The marketplace order links to the sale through MovimentoID.
                var pedido = context.MarketPlacePedido.Add(new MarketPlacePedido { EmpresaID = loja.EmpresaID, MarketPlace = marketPlace, MovimentoID = encomenda.ID, ClienteNome = "Cliente", Telefone = "11999990000", DataPedido = Emissao });
                var grupo = Financeiro.PagamentoRepositoryTests.Grupo(context, loja.EmpresaID, "/Movimentacao/Encomenda/EmProducao");
                context.SaveChanges();

                // The user has no Id, and its group carries the EmProducao permission key.
                new MovimentoRepository(context).IniciarProducaoEncomenda(encomenda, new Usuario { Id = null, EmpresaID = loja.EmpresaID, EstabelecimentoID = loja.ID, PessoaID = cliente.ID, GrupoPermissaoID = grupo.Id });

                // AsNoTracking reads the stored row, so the new Situacao must have been written to
                // the database.
                Assert.Equal((byte)MarketPlacePedidoSituacao.EmProducao, context.MarketPlacePedido.AsNoTracking().Single(p => p.ID == pedido.ID).Situacao);
            }
        }

        [Fact]
        public void GeraContasVendas_uma_conta_a_receber_por_parcela_dinheiro_e_pago_quitados()
        {
            var context = new EntitiesContext();
            // Total is 100; payments are 20 + 60 + 15 + 5 + 10 = 110. The payment flagged
            // NaoGerarConta gets no account.
            var venda = Venda(100m,
                Pagamento(20m, FormaPagamentoTipo.Dinheiro),
                Pagamento(60m, FormaPagamentoTipo.Cartao, parcelas: new[] { 25m, 35m }),
                Pagamento(15m, FormaPagamentoTipo.Cartao, dias: 30),
                Pagamento(5m, FormaPagamentoTipo.Cartao, pago: true),
                Pagamento(10m, FormaPagamentoTipo.Cartao, naoGerarConta: true));

            // PlanoConta ID 3 and a new CentroResultado are passed. The accounts are expected to
            // take plano 3 and no CentroResultadoID.
            new MovimentoRepository(context).GeraContasVendas(venda, new PlanoConta { ID = 3 }, new CentroResultado(), null, true, false, false);

            var contas = context.Conta.Local.ToList();
            // Expected: cash 20; card 60 split into 25 and 35 as parcels 1 and 2 of 2, due one and
            // two months later; 15 due after 30 days; 5 already paid and due at emission. Only the
            // cash and paid accounts are settled, with Pagamento at emission.
            Assert.Equal(new[] { 20m, 25m, 35m, 15m, 5m }, contas.Select(c => c.Valor));
            Assert.Equal(new byte[] { 1, 1, 2, 1, 1 }, contas.Select(c => c.Parcela));
            Assert.Equal(new byte[] { 1, 2, 2, 1, 1 }, contas.Select(c => c.Parcelas));
            Assert.Equal(new[] { Emissao, Emissao.AddMonths(1), Emissao.AddMonths(2), Emissao.AddDays(30), Emissao }, contas.Select(c => c.Vencimento));
            var pago = (byte)ContaSituacao.Pago;
            Assert.Equal(new[] { true, false, false, false, true }, contas.Select(c => c.Situacao == pago && c.Pagamento == Emissao));
            Assert.All(contas, c =>
            {
                Assert.Equal((byte)ContaTipo.ContaReceber, c.Tipo);
                Assert.Equal(9, c.PessoaID);
                Assert.Equal(3, c.PlanoContaID);
                Assert.Null(c.CentroResultadoID);
                Assert.Equal(5, c.MovimentoID);
            });
        }

        [Fact]
        public void GeraContasVendas_recusa_venda_sem_pagamento_ou_com_pagamento_menor_que_o_total()
        {
            var context = new EntitiesContext();
            var repositorio = new MovimentoRepository(context);

            // 99.99 paid against 100 throws, and a sale with no payment also throws.
            var menor = Assert.Throws<Exception>(() => repositorio.GeraContasVendas(Venda(100m, Pagamento(99.99m, FormaPagamentoTipo.Dinheiro)), null, null, null, true, false, false));
            Assert.Contains("menor que o total", menor.Message);
            Assert.Throws<Exception>(() => repositorio.GeraContasVendas(Venda(100m), null, null, null, true, false, false));

            // With the fifth argument false, 50 against 100 is accepted and yields one account.
            // Single also shows that the failed calls left no account in the context.
            repositorio.GeraContasVendas(Venda(100m, Pagamento(50m, FormaPagamentoTipo.Dinheiro)), null, null, null, false, false, false);
            Assert.Single(context.Conta.Local);
        }
    }
}
