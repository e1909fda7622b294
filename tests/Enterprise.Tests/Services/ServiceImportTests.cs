/*
 * Runs the till's import services end to end. Each test seeds its own company through Base, then
 * gives a service either routes on ApiFalsa or a ready list of models. It then runs Sincroniza,
 * AtualizaEstoque or BuscaOuCriacaoPorGuid and reopens a fresh EntitiesContext to check the rows
 * written. Services are built with the fake API's Url (or null when the test supplies the records
 * itself), the company GUID as a string and the token "tk". Queries filter by the test's own GUIDs
 * or IDs, so rows left in the shared database by other tests do not enter the assertions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Configuracao;
using Models.dbo;
using Models.Estoque;
using Models.Movimentacao;
using Models.Seguranca;
using Newtonsoft.Json;
using ServiceImport.Cadastro;
using ServiceImport.Configuracao;
using ServiceImport.Estoque;
using ServiceImport.Evento;
using ServiceImport.Financeiro;
using ServiceImport.Movimentacao;
using ServiceImport.Seguranca;
using ViewModels.Estoque;
using Xunit;
using EventoSituacao = Enumerador.Evento.EventoSituacao;

namespace Enterprise.Tests.Services
{
    /// <summary>
    /// 009_ServiceImport's services end to end: the central API is an in-process listener serving the
    /// test's JSON, the rows land in the tests' till database.
    /// </summary>
    [Collection("TillDatabase")]
    public class ServiceImportTests : IDisposable
    {
        // The till runs under pt-BR: the models' formatted dates (dd/MM/yyyy) are parsed back with it.
        readonly CultureInfo cultura = Thread.CurrentThread.CurrentCulture;

        /// <summary>
        /// Field initializers run before this body, so cultura holds the culture from before the
        /// switch to pt-BR. xUnit builds a new instance for each test, so every test starts under
        /// pt-BR. Placing the class in the "TillDatabase" collection keeps these tests from running
        /// in parallel with others in that collection, which also keeps the thread culture change
        /// from leaking across tests.
        /// </summary>
        public ServiceImportTests(EntitiesDatabase database)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
        }

        /// <summary>
        /// xUnit disposes the instance after each test, including failed ones, so the culture
        /// captured at construction is always put back.
        /// </summary>
        public void Dispose() { Thread.CurrentThread.CurrentCulture = cultura; }

        /// <summary>A company with one establishment, sector, product, price table and person, all new.</summary>
        class Base
        {
            /// <summary>
            /// Public fields so each test can read the database IDs and GUIDs of the seeded rows
            /// after the constructor has saved them.
            /// </summary>
            public Empresa Empresa; public Estabelecimento Estabelecimento; public Setor Setor;
            public Item Item; public Preco Preco; public Pessoa Pessoa;

            /// <summary>
            /// Saves in three rounds because each child needs its parent's database ID. The Empresa
            /// is saved before its ID is copied into Estabelecimento, and the Estabelecimento
            /// before Setor and Item take its ID.
            /// </summary>
            public Base()
            {
                using (var ctx = new EntitiesContext())
                {
                    Empresa = new Empresa { Nome = "Empresa" };
                    ctx.Empresa.Add(Empresa);
                    ctx.SaveChanges();
                    // Empresa.ID is only filled in by the SaveChanges above; without that save,
                    // EmpresaID would carry the default value.
                    Estabelecimento = new Estabelecimento { Nome = "Loja", EmpresaID = Empresa.ID };
                    ctx.Estabelecimento.Add(Estabelecimento);
                    ctx.SaveChanges();
                    Setor = new Setor { Nome = "Setor", EmpresaID = Empresa.ID, EstabelecimentoID = Estabelecimento.ID };
                    // The product belongs to both the company and, through BemEstabelecimentoID,
                    // the test's establishment, so stock and price imports can find it locally.
                    Item = new Item { Nome = "Produto", EmpresaID = Empresa.ID, BemEstabelecimentoID = Estabelecimento.ID };
                    Preco = new Preco { Nome = "Tabela", EmpresaID = Empresa.ID };
                    Pessoa = new Pessoa { Nome = "Responsável", EmpresaID = Empresa.ID };
                    ctx.Setor.Add(Setor); ctx.Item.Add(Item); ctx.Preco.Add(Preco); ctx.Pessoa.Add(Pessoa);
                    // The price update acts as the till's first user.
                    if (!ctx.Users.Any())
                        ctx.Users.Add(new Usuario { Id = Guid.NewGuid().ToString(), UserName = "operador", Email = "operador@empresa.example", EmpresaID = Empresa.ID, EstabelecimentoID = Estabelecimento.ID });
                    // One save inserts the sector, product, price table, person and, when the
                    // Users table was empty, the user. The user is only added once for the whole
                    // database, so it keeps the company of whichever test created it.
                    ctx.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Newtonsoft keeps the property names as written, so each anonymous object's property
        /// names become the JSON field names the fake API sends.
        /// </summary>
        static string Json(object objeto) => JsonConvert.SerializeObject(objeto);

        [Fact]
        public void FormaPagamento_importa_do_api_guarda_a_inclusao_e_remove_os_estabelecimentos_que_sairam()
        {
            var b = new Base();
            var guid = Guid.NewGuid();
            var fica = Guid.NewGuid();
            var sai = Guid.NewGuid();
            // Every call uses the same guid, so both runs describe one payment method. Each GUID
            // in links becomes a FormaPagamentoEstabelecimento entry that names the test's
            // establishment only by its GUID string.
            Func<string, string, Guid[], string> forma = (nome, inclusao, links) => Json(new[] { new
            {
                GUID = guid, Nome = nome, InclusaoFormatado = inclusao, EdicaoFormatado = inclusao,
                FormaPagamentoCondicaoPagamento = new object[0],
                FormaPagamentoEstabelecimento = links.Select(l => new { GUID = l, EstabelecimentoGuid = b.Estabelecimento.GUID.ToString() })
            } });
            using (var api = new ApiFalsa())
            {
                // First run: name "Dinheiro", inclusion 2020-01-02 03:04:05, and two establishment
                // links.
                api.Rota("/api/SincronizaFormaPagamento/GetTodos", forma("Dinheiro", "2020-01-02 03:04:05", new[] { fica, sai }));
                // The local list is empty, so the service takes its records from the GetTodos
                // route.
                using (var ctx = new EntitiesContext())
                    new FormaPagamentoServico(ctx, api.Url, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, new List<global::Models.Financeiro.FormaPagamento>());
                // Single requires exactly one request for the sync. It must carry the company GUID
                // in the query and "bearer " followed by the token as authorization.
                var pedido = api.Pedidos.Single();
                Assert.Equal("?guid=" + b.Empresa.GUID, pedido.Query);
                Assert.Equal("bearer tk", pedido.Autorizacao);

                // Second run on the same route: new name, later inclusion date and only the "fica"
                // link. The expected result is the new name, the first run's inclusion date and
                // the "sai" link removed.
                api.Rota("/api/SincronizaFormaPagamento/GetTodos", forma("Dinheiro novo", "2021-05-06 07:08:09", new[] { fica }));
                using (var ctx = new EntitiesContext())
                    new FormaPagamentoServico(ctx, api.Url, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, new List<global::Models.Financeiro.FormaPagamento>());
            }
            using (var ctx = new EntitiesContext())
            {
                var salva = ctx.FormaPagamento.Single(x => x.GUID == guid);
                Assert.Equal("Dinheiro novo", salva.Nome);
                Assert.Equal(b.Empresa.ID, salva.EmpresaID);
                // Parsed from the first run's "2020-01-02 03:04:05": a re-import must not
                // overwrite Inclusao with the 2021 value.
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), salva.Inclusao);
                Assert.Equal(new[] { fica }, salva.FormaPagamentoEstabelecimento.Select(x => x.GUID));
                // The link arrived with only an establishment GUID string; it must be stored with
                // the local database ID.
                Assert.Equal(b.Estabelecimento.ID, salva.FormaPagamentoEstabelecimento.Single().EstabelecimentoID);
            }
        }

        [Fact]
        public void GrupoPermissao_para_no_primeiro_grupo_sem_nome_e_falha_do_api_vira_excecao()
        {
            var b = new Base();
            // Three group IDs; nomes gives the middle group an empty Name, while the first and
            // third have unique names.
            string[] ids = { Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
            string[] nomes = { "Caixa " + ids[0], "", "Gerente " + ids[2] };
            using (var api = new ApiFalsa())
            {
                // The access hours travel as text ("08:00", "18:30") and must come back as
                // TimeSpan values.
                api.Rota("/api/SincronizaGrupoPermissao/GetTodos", Json(ids.Select((id, i) => new { Id = id, Name = nomes[i], Descricao = "Grupo", AcessoHoraInicioFormatado = "08:00", AcessoHoraFimFormatado = "18:30", AcessoSegunda = true })));
                using (var ctx = new EntitiesContext())
                    new GrupoPermissaoServico(ctx, api.Url, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, new List<GrupoPermissao>());

                using (var ctx = new EntitiesContext())
                {
                    // Restricted to this test's IDs. Single expects only the first group: the
                    // nameless second group stops the import, so the third group is not saved even
                    // though it has a name.
                    var grupos = ctx.GrupoPermissao.Where(x => ids.Contains(x.Id)).ToList();
                    var grupo = Assert.Single(grupos);
                    Assert.Equal(nomes[0], grupo.Name);
                    Assert.Equal(b.Empresa.ID, grupo.EmpresaID);
                    Assert.Equal(new TimeSpan(18, 30, 0), grupo.AcessoHoraFim);
                    Assert.True(grupo.AcessoSegunda);
                }

                // From here the fake API answers with HTTP 500 instead of the route's JSON.
                api.Status = 500;
                using (var ctx = new EntitiesContext())
                {
                    // Assert.Throws checks the exact type, so the service must throw a plain
                    // Exception, not a subclass. Its message must start with the "Grupo de
                    // Permissão: " prefix.
                    var erro = Assert.Throws<Exception>(() => new GrupoPermissaoServico(ctx, api.Url, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, new List<GrupoPermissao>()));
                    Assert.StartsWith("Grupo de Permissão: ", erro.Message);
                }
            }
        }

        [Fact]
        public void AtualizaPreco_grava_preco_so_quando_muda_e_remove_linhas_que_sairam()
        {
            var b = new Base();
            // One header GUID shared by every batch, so each run updates the same AtualizaPreco
            // instead of adding a new one.
            var cabecalho = Guid.NewGuid();
            // Builds a header with two lines for one run of the service. The URL is null, so the
            // service works only on the list passed.
            Action<Guid, decimal> lote = (linha, preco) =>
            {
                var atualiza = new AtualizaPreco { GUID = cabecalho, NomeArquivo = "precos.csv", PrecoID = b.Preco.ID, InclusaoFormatado = "2020-01-02", EdicaoFormatado = "2020-01-02" };
                // The line sends a minimum of 1, yet the assertion below expects the stored
                // minimum to be 10, the same as the price.
                atualiza.AtualizaPrecoItem.Add(new AtualizaPrecoItem { GUID = linha, ItemGuid = b.Item.GUID.ToString(), ItemID = b.Item.ID, Preco = preco, PrecoMinimo = 1 });
                // A line for a product this till does not have is skipped.
                atualiza.AtualizaPrecoItem.Add(new AtualizaPrecoItem { GUID = Guid.NewGuid(), ItemGuid = Guid.NewGuid().ToString(), Preco = 99 });
                using (var ctx = new EntitiesContext())
                    new AtualizaPrecoServico(ctx, null, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, new List<AtualizaPreco> { atualiza });
            };
            // Counts the price history rows of the seeded product; each real price change should
            // add exactly one.
            Func<EntitiesContext, int> historicos = ctx => ctx.ItemPrecoHistorico.Count(x => x.ItemID == b.Item.ID);
            var primeira = Guid.NewGuid();

            // The same line with the same price of 10 is imported twice. The second run changes
            // nothing, so only one ItemPreco and one history row may exist afterwards.
            lote(primeira, 10m);
            lote(primeira, 10m);
            using (var ctx = new EntitiesContext())
            {
                var itemPreco = ctx.ItemPreco.Single(x => x.ItemID == b.Item.ID && x.PrecoID == b.Preco.ID);
                // Both price and minimum read 10 after the two runs.
                Assert.Equal(new[] { 10m, 10m }, new[] { itemPreco.Preco, itemPreco.PrecoMinimo });
                Assert.Equal(1, historicos(ctx));
                var atualiza = ctx.AtualizaPreco.Single(x => x.GUID == cabecalho);
                // The header keeps only the known product's line; the line for the unknown product
                // was never stored.
                Assert.Equal(new[] { primeira }, atualiza.AtualizaPrecoItem.Select(x => x.GUID));
            }

            var segunda = Guid.NewGuid();
            // A new line GUID with price 12. The price changes, so history grows to 2. The line
            // "primeira", absent from this batch, must be removed from the header.
            lote(segunda, 12m);
            using (var ctx = new EntitiesContext())
            {
                Assert.Equal(12m, ctx.ItemPreco.Single(x => x.ItemID == b.Item.ID && x.PrecoID == b.Preco.ID).Preco);
                Assert.Equal(2, historicos(ctx));
                var linha = ctx.AtualizaPreco.Single(x => x.GUID == cabecalho).AtualizaPrecoItem.Single();
                Assert.Equal(segunda, linha.GUID);
                // The remaining line is the new one, holding the new price.
                Assert.Equal(12m, linha.Preco);
            }
        }

        [Fact]
        public void AtualizaPreco_le_o_historico_do_produto_achado_pelo_GUID_e_nao_pelo_ItemID_do_servidor()
        {
            var b = new Base();
            // The product's last change kept the price at 8 (only its minimum changed).
            using (var ctx = new EntitiesContext())
            {
                // A prior change where the price stayed 8 and only the minimum went from 4 to 5.
                // Its Preco is the value the next change must record as the previous price.
                ctx.ItemPrecoHistorico.Add(new ItemPrecoHistorico { GUID = Guid.NewGuid(), Inclusao = DateTime.Now, Edicao = DateTime.Now, ItemID = b.Item.ID, PrecoID = b.Preco.ID, Preco = 8m, PrecoAnterior = 8m, PrecoMinimo = 5m, PrecoMinimoAnterior = 4m });
                ctx.SaveChanges();
            }
            // The server's ItemID is not sent; the line names the product by its GUID.
            var atualiza = new AtualizaPreco { GUID = Guid.NewGuid(), NomeArquivo = "precos.csv", PrecoID = b.Preco.ID, InclusaoFormatado = "2020-01-02", EdicaoFormatado = "2020-01-02" };
            // ItemID is left unset, so the service can only reach the product's history through
            // the ItemGuid it resolves locally.
            atualiza.AtualizaPrecoItem.Add(new AtualizaPrecoItem { GUID = Guid.NewGuid(), ItemGuid = b.Item.GUID.ToString(), Preco = 15m });
            using (var ctx = new EntitiesContext())
                new AtualizaPrecoServico(ctx, null, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, new List<AtualizaPreco> { atualiza });

            using (var ctx = new EntitiesContext())
            {
                var novo = ctx.ItemPrecoHistorico.Single(x => x.ItemID == b.Item.ID && x.Preco == 15m);
                // A new price of 15 over the stored 8 gives PrecoAnterior 8, read from the
                // product's latest history row.
                Assert.Equal(8m, novo.PrecoAnterior);
            }
        }

        [Fact]
        public void AtualizaPreco_cada_historico_guarda_como_anterior_o_preco_da_mudanca_de_antes()
        {
            var b = new Base();
            // Three separate headers, each with a new GUID, change the product's price to 10, then
            // 12, then 15.
            foreach (var preco in new[] { 10m, 12m, 15m })
            {
                var atualiza = new AtualizaPreco { GUID = Guid.NewGuid(), NomeArquivo = "precos.csv", PrecoID = b.Preco.ID, InclusaoFormatado = "2020-01-02", EdicaoFormatado = "2020-01-02" };
                atualiza.AtualizaPrecoItem.Add(new AtualizaPrecoItem { GUID = Guid.NewGuid(), ItemGuid = b.Item.GUID.ToString(), Preco = preco });
                using (var ctx = new EntitiesContext())
                    new AtualizaPrecoServico(ctx, null, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, new List<AtualizaPreco> { atualiza });
            }

            // Ordered by price (10, 12, 15), the previous prices are 0, 10 and 12. The first
            // change has no earlier history, and each later change takes the price of the one
            // before.
            using (var ctx = new EntitiesContext())
                Assert.Equal(new[] { 0m, 10m, 12m }, ctx.ItemPrecoHistorico.Where(x => x.ItemID == b.Item.ID).OrderBy(x => x.Preco).Select(x => x.PrecoAnterior).ToArray());
        }

        [Fact]
        public void Produto_importa_todas_as_paginas_do_api_e_so_guarda_balanca_de_fracionado()
        {
            var b = new Base();
            var guids = new[] { Guid.NewGuid(), Guid.NewGuid() };
            // Builds product i: only product 1 is fractional, yet both arrive with Balanca true.
            // Each carries one price for the test's price table, named only by its GUID.
            Func<int, object> produto = i => new
            {
                GUID = guids[i], Nome = "Produto " + i, InclusaoFormatado = "2020-01-02 03:04:05", EdicaoFormatado = "2020-01-02 03:04:05",
                QuantidadeFracionada = i == 1, Balanca = true,
                ItemPreco = new[] { new { GUID = Guid.NewGuid(), PrecoGuid = b.Preco.GUID.ToString(), Preco = 7.5m } }
            };
            var empresa = b.Empresa.GUID.ToString();
            using (var api = new ApiFalsa())
            {
                // The totals route answers the bare count "2".
                api.Rota("/api/SincronizaProduto/GetTodosTotais", "2");
                // The page route picks its product from the query: skip=0 gets product 0, and any
                // other request gets product 1.
                api.Rotas["/api/SincronizaProduto/GetTodosLote"] = p => Json(new[] { produto(p.Query.Contains("skip=0") ? 0 : 1) });
                using (var ctx = new EntitiesContext())
                    new ProdutoServico(ctx, api.Url, empresa, "tk").Sincroniza(b.Empresa, new List<Item>(), 1);
                // Three requests in this order, each carrying the company GUID: the total, the
                // first page and the second page.
                Assert.Equal(new[] { "?guid=" + empresa, "?guid=" + empresa + "&skip=0&take=1", "?guid=" + empresa + "&skip=1&take=1" }, api.Pedidos.Select(x => x.Query));
            }
            using (var ctx = new EntitiesContext())
            {
                var itens = guids.Select(g => ctx.Item.Single(x => x.GUID == g)).ToList();
                // Product 0 is not fractional, so its Balanca flag is dropped to false; product 1
                // keeps true.
                Assert.Equal(new[] { false, true }, itens.Select(x => x.Balanca));
                Assert.All(itens, x => Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), x.Inclusao));
                Assert.All(itens, x => Assert.Equal(b.Empresa.ID, x.EmpresaID));
                // The price entry's PrecoGuid must resolve to the local price table's ID.
                Assert.All(itens, x => Assert.Equal(new[] { b.Preco.ID }, x.ItemPreco.Select(p => p.PrecoID)));
            }
        }

        [Fact]
        public void AtualizaEstoque_natureza_1_soma_menos_1_subtrai_0_segue_a_natureza_do_servidor()
        {
            var b = new Base();
            using (var ctx = new EntitiesContext())
            {
                // Starting stock of 10 in both Qtde and Qtde1 for the product in the test's
                // sector.
                ctx.ItemEstoque.Add(new ItemEstoque { ItemID = b.Item.ID, EstabelecimentoID = b.Estabelecimento.ID, SetorID = b.Setor.ID, Qtde = 10, Qtde1 = 10 });
                ctx.SaveChanges();
            }
            // Each movement names product, establishment and sector only by GUID strings, with
            // Fator 1 and Situacao 1.
            Func<short, decimal, AtualizarEstoqueViewModel> mov = (natureza, qtde) => new AtualizarEstoqueViewModel
            {
                Guid = Guid.NewGuid(), Natureza = natureza, Quantidade = qtde, Fator = 1, Emissao = "2020-01-02 10:30:00", Situacao = 1,
                ItemGuid = b.Item.GUID.ToString(), EstabelecimentoGuid = b.Estabelecimento.GUID.ToString(), SetorGuid = b.Setor.GUID.ToString()
            };
            // Movements: +5 with nature 1, 3 with nature −1, and 100 with nature 0, whose
            // direction the API must supply.
            var lote = new List<AtualizarEstoqueViewModel> { mov(1, 5), mov(-1, 3), mov(0, 100) };
            using (var api = new ApiFalsa())
            {
                // A movement with Natureza 0 is read again from the API, which gives its real nature, and moves the stock by it.
                api.Rota("/api/SincronizaEstoque/ObterPorGuid", Json(new { Success = true, Result = new[] { new { Natureza = 1, Emissao = "2020-01-03 11:00:00" } } }));
                using (var ctx = new EntitiesContext())
                    new ProdutoServico(ctx, api.Url, b.Empresa.GUID.ToString(), "tk").AtualizaEstoque(lote, Guid.NewGuid().ToString(), b.Estabelecimento.ID);
                // Only the nature-0 movement triggers a lookup; the movements with nature 1 and −1
                // are applied without a request.
                Assert.Contains("guid=" + lote[2].Guid, api.Pedidos.Single().Query);
            }
            using (var ctx = new EntitiesContext())
            {
                var estoque = ctx.ItemEstoque.Single(x => x.ItemID == b.Item.ID);
                // 10 + 5 − 3 + 100 = 112: the nature-0 movement adds because the API reports
                // nature 1. Both quantities are moved alike.
                Assert.Equal(new[] { 112m, 112m }, new[] { estoque.Qtde, estoque.Qtde1 });
                var guids = lote.Select(x => x.Guid).ToList();
                // ToList pulls the rows into memory first, where ordering by position in the
                // batch's own list is possible.
                var movimentos = ctx.Estoque.Where(x => guids.Contains(x.GUID)).ToList().OrderBy(x => guids.IndexOf(x.GUID)).ToList();
                // The third movement is stored with the API's nature 1, not the 0 it arrived with.
                Assert.Equal(new short[] { 1, -1, 1 }, movimentos.Select(x => (short)x.Natureza));
                // The API's Emissao (2020-01-03 11:00) replaces the 2020-01-02 10:30 the batch
                // carried.
                Assert.Equal(new DateTime(2020, 1, 3, 11, 0, 0), movimentos[2].Emissao);
                // Every movement's sector resolves from its GUID to the local Setor ID.
                Assert.All(movimentos, m => Assert.Equal(b.Setor.ID, m.SetorID));
            }
        }

        [Fact]
        public void Fabricante_que_o_api_nao_conhece_volta_null_sem_importar_todos()
        {
            var b = new Base();
            using (var api = new ApiFalsa())
            {
                // The single-record route answers an empty array. The full-list route holds an
                // unrelated manufacturer the service must not fall back to.
                api.Rota("/api/SincronizaFabricante/ObterPorGuid", "[]");
                api.Rota("/api/SincronizaFabricante/GetTodos", Json(new[] { new { GUID = Guid.NewGuid(), Nome = "Outro", InclusaoFormatado = "2020-01-02", EdicaoFormatado = "2020-01-02" } }));
                using (var ctx = new EntitiesContext())
                    Assert.Null(new FabricanteServico(ctx, api.Url, b.Empresa.GUID.ToString(), "tk").BuscaOuCriacaoPorGuid(b.Empresa, Guid.NewGuid()));
                // Only the single-record path was requested; GetTodos was never called.
                Assert.Equal(new[] { "/api/SincronizaFabricante/ObterPorGuid" }, api.Pedidos.Select(x => x.Caminho));
            }
        }

        [Fact]
        public void Produto_com_NCM_Cest_e_CFOP_que_o_caixa_nao_tem_e_importado_ligado_a_eles()
        {
            var b = new Base();
            // A local tax situation with code "00", referenced by the incoming tax entry only
            // through its GUID.
            var situacao = new global::Models.Sped.SituacaoTributaria { GUID = Guid.NewGuid(), Codigo = "00" };
            using (var ctx = new EntitiesContext()) { ctx.SituacaoTributaria.Add(situacao); ctx.SaveChanges(); }
            var guid = Guid.NewGuid();
            // The first eight hex digits of a fresh GUID ("N" has no hyphens) give an
            // eight-character NCM code that changes from run to run.
            var ncm = guid.ToString("N").Substring(0, 8);
            // NCM, Cest and CFOP arrive with codes and GUIDs the till lacks; the CFOP also travels
            // inline with ID 5102.
            var produto = Json(new[] { new
            {
                GUID = guid, Nome = "Produto", InclusaoFormatado = "2020-01-02 03:04:05", EdicaoFormatado = "2020-01-02 03:04:05",
                NCMCodigo = ncm, NCMNome = "NCM novo", CestGuid = Guid.NewGuid().ToString(), CestCodigo = "0100100", CestNome = "Cest novo",
                ItemTributo = new[] { new { GUID = Guid.NewGuid(), SituacaoTributariaGuid = situacao.GUID.ToString(),
                    ItemTributoCFOP = new[] { new { GUID = Guid.NewGuid(), CfopGuid = Guid.NewGuid().ToString(), CFOP = new { ID = 5102, Codigo = "5102", Nome = "Venda" } } } } }
            } });
            using (var ctx = new EntitiesContext())
                new ProdutoServico(ctx, null, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, JsonConvert.DeserializeObject<List<Item>>(produto));
            using (var ctx = new EntitiesContext())
            {
                var item = ctx.Item.Single(x => x.GUID == guid);
                // The missing NCM, Cest and CFOP must be created and linked to the product by
                // their codes.
                Assert.Equal(ncm, item.NCM.Codigo);
                Assert.Equal("0100100", item.Cest.Codigo);
                Assert.Equal("5102", item.ItemTributo.Single().ItemTributoCFOP.Single().CFOP.Codigo);
            }
        }

        [Fact]
        public void AtualizaEstoque_com_produto_que_falta_no_meio_do_lote_soma_cada_movimento_uma_vez()
        {
            var b = new Base();
            // A product GUID the till does not have yet.
            var novo = Guid.NewGuid();
            // Every movement adds 5 to its product.
            Func<Guid, AtualizarEstoqueViewModel> mov = item => new AtualizarEstoqueViewModel
            {
                Guid = Guid.NewGuid(), Natureza = 1, Quantidade = 5, Fator = 1, Emissao = "2020-01-02 10:30:00", Situacao = 1,
                ItemGuid = item.ToString(), EstabelecimentoGuid = b.Estabelecimento.GUID.ToString(), SetorGuid = b.Setor.GUID.ToString()
            };
            using (var api = new ApiFalsa())
            {
                // The second movement's product is not in the till yet: the API gives it.
                api.Rota("/api/SincronizaProduto/GetPorGuid", Json(new[] { new { GUID = novo, Nome = "Novo", InclusaoFormatado = "2020-01-02 03:04:05", EdicaoFormatado = "2020-01-02 03:04:05" } }));
                // The first movement is for the seeded product, the second for the missing one,
                // which must be fetched in the middle of the batch.
                using (var ctx = new EntitiesContext())
                    new ProdutoServico(ctx, api.Url, b.Empresa.GUID.ToString(), "tk").AtualizaEstoque(new List<AtualizarEstoqueViewModel> { mov(b.Item.GUID), mov(novo) }, Guid.NewGuid().ToString(), b.Estabelecimento.ID);
            }
            using (var ctx = new EntitiesContext())
            {
                // 5, not 10: fetching the missing product must not make the service apply the
                // first movement again. The seeded product had no stock row before this test.
                Assert.Equal(5m, ctx.ItemEstoque.Single(x => x.ItemID == b.Item.ID).Qtde);
                // The fetched product got its own stock row, also holding 5.
                Assert.Equal(5m, ctx.ItemEstoque.Single(x => x.Item.GUID == novo).Qtde);
            }
        }

        [Fact]
        public void RegraDesconto_reimportada_guarda_as_faixas_que_o_servidor_ainda_manda()
        {
            var b = new Base();
            // One rule with one range (10 to 100, value 5); the same object is imported twice.
            var regra = new RegraDesconto { GUID = Guid.NewGuid(), Nome = "Atacado" };
            regra.RegraDescontoTabela.Add(new RegraDescontoTabela { GUID = Guid.NewGuid(), De = 10, Ate = 100, Valor = 5 });
            // Imports the rule and, in the same context, returns the database IDs of its ranges.
            Func<List<int>> faixas = () =>
            {
                using (var ctx = new EntitiesContext())
                {
                    new RegraDescontoServico(ctx, null, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, new List<RegraDesconto> { regra });
                    return ctx.RegraDescontoTabela.Where(x => x.RegraDesconto.GUID == regra.GUID).Select(x => x.ID).ToList();
                }
            };
            var primeira = faixas();
            Assert.Single(primeira);
            // The second import returns the same IDs: the range the server still sends is kept,
            // not deleted and inserted again.
            Assert.Equal(primeira, faixas());
        }

        [Fact]
        public void Permissao_buscada_por_guid_nao_remove_as_outras_autorizacoes_do_grupo()
        {
            var b = new Base();
            GrupoPermissao grupo;
            Autorizavel suprimento;
            using (var ctx = new EntitiesContext())
            {
                // The group is built through the shared helper with the keys "Caixa" and
                // "Sangria".
                grupo = PagamentoRepositoryTests.Grupo(ctx, b.Empresa.ID, "Caixa", "Sangria");
                ctx.SaveChanges();
                // "Suprimento" exists as an authorizable item but is not yet granted to the group.
                suprimento = ctx.Autorizavel.Add(new Autorizavel { Chave = "Suprimento", ModuloID = Modulo.Financeiro });
                ctx.SaveChanges();
            }
            var nova = Guid.NewGuid();
            using (var api = new ApiFalsa())
            {
                // The API knows one new authorization: the group's Id paired with "Suprimento".
                api.Rota("/api/SincronizaAutorizacao/ObterPorGuid", Json(new[] { new { GUID = nova, GrupoId = grupo.Id, AutorizavelChave = "Suprimento", AutorizavelID = suprimento.ID, InclusaoFormatado = "2020-01-02", EdicaoFormatado = "2020-01-02" } }));
                using (var ctx = new EntitiesContext())
                    Assert.NotNull(new PermissaoServico(ctx, api.Url, b.Empresa.GUID.ToString(), "tk").BuscaOuCriacaoPorGuid(b.Empresa, nova));
            }
            using (var ctx = new EntitiesContext())
                Assert.Equal(new[] { "Caixa", "Sangria", "Suprimento" }, ctx.Autorizacao.Where(x => x.GrupoId == grupo.Id).Select(x => x.Autorizavel.Chave).OrderBy(x => x));
        }

        [Fact]
        public void Evento_so_passa_para_Aberto_e_nunca_reabre_encerrado()
        {
            var b = new Base();
            var antes = new DateTime(2020, 1, 2, 3, 4, 5);
            // Saves an event in the given state with the fixed inclusion date antes and returns
            // its GUID.
            Func<EventoSituacao, Guid> evento = situacao =>
            {
                using (var ctx = new EntitiesContext())
                {
                    var e = new global::Models.Evento.Evento { Nome = "Festa", EmpresaID = b.Empresa.ID, EstabelecimentoID = b.Estabelecimento.ID, ResponsavelID = b.Pessoa.ID, Situacao = (byte)situacao, Inclusao = antes };
                    ctx.Evento.Add(e);
                    ctx.SaveChanges();
                    return e.GUID;
                }
            };
            var iniciado = evento(EventoSituacao.Iniciado);
            var encerrado = evento(EventoSituacao.Encerrado);
            var outro = evento(EventoSituacao.Iniciado);
            var novo = Guid.NewGuid();
            // Incoming states: an Iniciado event sent as Aberto, an Encerrado event sent as
            // Aberto, an Iniciado event sent as Cancelado, and an unknown event sent as Iniciado.
            var chegam = new[] { Tuple.Create(iniciado, EventoSituacao.Aberto), Tuple.Create(encerrado, EventoSituacao.Aberto), Tuple.Create(outro, EventoSituacao.Cancelado), Tuple.Create(novo, EventoSituacao.Iniciado) };
            using (var api = new ApiFalsa())
            {
                api.Rota("/api/SincronizaEvento/GetTodos", Json(chegam.Select(c => new { GUID = c.Item1, Nome = "Festa", Situacao = (byte)c.Item2, EstabelecimentoGUID = b.Estabelecimento.GUID.ToString(), ResponsavelGUID = b.Pessoa.GUID.ToString() })));
                using (var ctx = new EntitiesContext())
                    new EventoServico(ctx, api.Url, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, new List<global::Models.Evento.Evento>());
            }
            using (var ctx = new EntitiesContext())
            {
                Func<Guid, global::Models.Evento.Evento> ler = g => ctx.Evento.Single(x => x.GUID == g);
                // Iniciado moves to Aberto.
                Assert.Equal((byte)EventoSituacao.Aberto, ler(iniciado).Situacao);
                // Encerrado is never reopened.
                Assert.Equal((byte)EventoSituacao.Encerrado, ler(encerrado).Situacao);
                // Cancelado is not applied, so the event stays Iniciado.
                Assert.Equal((byte)EventoSituacao.Iniciado, ler(outro).Situacao);
                // The new event arrives as Iniciado yet is stored as Aberto.
                Assert.Equal((byte)EventoSituacao.Aberto, ler(novo).Situacao);
                // Updating the state leaves the local inclusion date untouched.
                Assert.Equal(antes, ler(iniciado).Inclusao);
                // The responsible person of a new event resolves from ResponsavelGUID to the local
                // ID.
                Assert.Equal(b.Pessoa.ID, ler(novo).ResponsavelID);
            }
        }

        [Fact]
        public void Participante_novo_vendedor_de_si_mesmo_ou_que_o_api_nao_conhece_fica_sem_vendedor()
        {
            var b = new Base();
            var proprio = Guid.NewGuid();
            var desconhecido = Guid.NewGuid();
            // Two sellers. The first names itself as its own seller; the second names a GUID the
            // API does not know.
            var pessoas = new[] { proprio, desconhecido }.Select((vendedor, i) => new
            {
                GUID = i == 0 ? proprio : Guid.NewGuid(), Nome = "Vendedor " + i, Vendedor = true,
                InclusaoFormatado = "2020-01-02 03:04:05", EdicaoFormatado = "2020-01-02 03:04:05", VendedorGUID = vendedor.ToString()
            }).ToList();
            using (var api = new ApiFalsa())
            {
                // The API knows the first person and answers an empty list for a GUID it does not know.
                // After a few requests it answers no JSON, so a lookup loop ends in an error, not a stack overflow.
                api.Rotas["/api/SincronizaParticipante/ObterPorGuid"] = p => api.Pedidos.Count > 5 ? "Too Many Requests" : p.Query.Contains(proprio.ToString()) ? Json(pessoas.Take(1)) : "[]";
                using (var ctx = new EntitiesContext())
                    new ParticipanteServico(ctx, api.Url, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, JsonConvert.DeserializeObject<List<Pessoa>>(Json(pessoas)));
                // A single request, for the unknown GUID only. The self-reference is resolved
                // without asking the API, and the empty answer ends the lookup.
                Assert.Contains("guid=" + desconhecido, api.Pedidos.Single().Query);
            }
            using (var ctx = new EntitiesContext())
            {
                var salvas = pessoas.Select(p => ctx.Pessoa.Single(x => x.GUID == p.GUID)).ToList();
                // Neither reference becomes a link: both persons are saved with no seller.
                Assert.All(salvas, x => Assert.Null(x.VendedorID));
                Assert.All(salvas, x => Assert.Equal(b.Empresa.ID, x.EmpresaID));
            }
        }

        [Fact]
        public void Dispositivo_novo_que_aponta_para_si_ou_para_um_que_o_api_nao_conhece_importa_sem_o_vinculo()
        {
            var b = new Base();
            var proprio = Guid.NewGuid();
            var desconhecido = Guid.NewGuid();
            // One device: its DFe device points to an unknown GUID and its automatic-finish device
            // points to itself.
            var json = Json(new[] { new { GUID = proprio, Nome = "Caixa 01", EstabelecimentoGuid = b.Estabelecimento.GUID.ToString(),
                DispositivoDFeGuid = desconhecido.ToString(), FinalizarVendaAutomaticoDispositivoGuid = proprio.ToString() } });
            using (var api = new ApiFalsa())
            {
                // As for persons: the device itself, an empty list for an unknown GUID, no JSON after a few requests.
                api.Rotas["/api/SincronizaDispositivo/ObterPorGuid"] = p => api.Pedidos.Count > 5 ? "Too Many Requests" : p.Query.Contains(proprio.ToString()) ? json : "[]";
                using (var ctx = new EntitiesContext())
                    new DispositivoServico(ctx, api.Url, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, JsonConvert.DeserializeObject<List<Dispositivo>>(json));
                // As with persons, only the unknown GUID is asked for, once.
                Assert.Contains("guid=" + desconhecido, api.Pedidos.Single().Query);
            }
            using (var ctx = new EntitiesContext())
            {
                var dispositivo = ctx.Dispositivo.Single(x => x.GUID == proprio);
                Assert.Equal(b.Estabelecimento.ID, dispositivo.EstabelecimentoID);
                // The unknown DFe device leaves no link.
                Assert.Null(dispositivo.DispositivoDFeID);
                // The self-reference is dropped as well.
                Assert.Null(dispositivo.FinalizarVendaAutomaticoDispositivoID);
            }
        }

        [Fact]
        public void Equipe_mantem_o_membro_que_o_api_ainda_manda_com_outro_ID()
        {
            var b = new Base();
            // Team saved locally with one member, which receives its local ID on save.
            var equipe = new Equipe { Nome = "Equipe", EmpresaID = b.Empresa.ID };
            var membro = new EquipePessoa { PessoaID = b.Pessoa.ID };
            equipe.EquipePessoa.Add(membro);
            using (var ctx = new EntitiesContext())
            {
                ctx.Equipe.Add(equipe);
                ctx.SaveChanges();
            }
            // The server's member carries its own ID (here none), matched by GUID.
            var chega = new Equipe { GUID = equipe.GUID, Nome = "Equipe" };
            // The incoming member has no ID of its own and names the person only by GUID; it
            // matches the stored member through its GUID.
            chega.EquipePessoa.Add(new EquipePessoa { GUID = membro.GUID, PessoaGuid = b.Pessoa.GUID.ToString() });
            using (var ctx = new EntitiesContext())
                new EquipeServico(ctx, null, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, new List<Equipe> { chega });
            using (var ctx = new EntitiesContext())
                Assert.Equal(new[] { membro.ID }, ctx.Equipe.Single(x => x.GUID == equipe.GUID).EquipePessoa.Select(x => x.ID));
        }

        [Fact]
        public void Evento_guarda_inicio_e_fim_do_api()
        {
            var b = new Base();
            var inicio = new DateTime(2020, 3, 4, 19, 0, 0);
            // The end falls after midnight, on the next day, so both full date-times must survive
            // the import.
            var fim = new DateTime(2020, 3, 5, 2, 0, 0);
            var evento = new global::Models.Evento.Evento { GUID = Guid.NewGuid(), Nome = "Festa", Inicio = inicio, Fim = fim, EstabelecimentoGUID = b.Estabelecimento.GUID.ToString(), ResponsavelGUID = b.Pessoa.GUID.ToString() };
            using (var ctx = new EntitiesContext())
                new EventoServico(ctx, null, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, new List<global::Models.Evento.Evento> { evento });
            using (var ctx = new EntitiesContext())
            {
                var salvo = ctx.Evento.Single(x => x.GUID == evento.GUID);
                Assert.Equal(new[] { inicio, fim }, new[] { salvo.Inicio, salvo.Fim });
            }
        }

        [Fact]
        public void PainelControle_liga_o_modelo_de_email_fiscal_local_pelo_GUID()
        {
            var b = new Base();
            var modelo = new ModeloEmail { Nome = "DFe", EmpresaID = b.Empresa.ID };
            using (var ctx = new EntitiesContext()) { ctx.ModeloEmail.Add(modelo); ctx.SaveChanges(); }
            var guid = Guid.NewGuid();
            // The server's ID of the template is not the till's.
            var painel = Json(new[] { new { GUID = guid, InclusaoFormatado = "2020-01-02", EdicaoFormatado = "2020-01-02",
                PainelControleFiscal = new { GUID = Guid.NewGuid(), DFeModeloEmailID = modelo.ID + 1000, DFeModeloEmailGUID = modelo.GUID.ToString() } } });
            using (var ctx = new EntitiesContext())
                new PainelControleServico(ctx, null, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, JsonConvert.DeserializeObject<List<PainelControle>>(painel));
            using (var ctx = new EntitiesContext())
            {
                var salvo = ctx.PainelControle.Single(x => x.GUID == guid);
                // The stored ID is the local template's, found through DFeModeloEmailGUID.
                Assert.Equal(modelo.ID, salvo.PainelControleFiscal.DFeModeloEmailID);
                // Its PainelControleGeral would tell the program's start (InicioTests) that this is no first run.
                ctx.PainelControleGeral.Remove(salvo.PainelControleGeral);
                // Saves the removal so no PainelControleGeral from this test remains in the shared
                // database.
                ctx.SaveChanges();
            }
        }

        [Fact]
        public void TaxaEntregaDistancia_liga_a_faixa_ao_estabelecimento_local_pelo_GUID()
        {
            var b = new Base();
            var guid = Guid.NewGuid();
            // The establishment ID is offset by 1000; the local row is reachable only through
            // EstabelecimentoGUID.
            var faixa = Json(new[] { new { GUID = guid, EstabelecimentoID = b.Estabelecimento.ID + 1000, EstabelecimentoGUID = b.Estabelecimento.GUID, De = 0, Ate = 5, Valor = 7 } });
            using (var ctx = new EntitiesContext())
                new TaxaEntregaDistanciaServico(ctx, null, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, JsonConvert.DeserializeObject<List<global::Models.Delivery.TaxaEntregaDistancia>>(faixa));
            using (var ctx = new EntitiesContext())
                Assert.Equal(b.Estabelecimento.ID, ctx.TaxaEntregaDistancia.Single(x => x.GUID == guid).EstabelecimentoID);
        }

        [Fact]
        public void Fechamento_guarda_a_empresa_e_o_estabelecimento_locais()
        {
            var b = new Base();
            var guid = Guid.NewGuid();
            // Company and establishment IDs are both offset by 1000. The record is a single
            // object, not a list, with no items.
            var fechamento = Json(new { GUID = guid, Periodo = 202001, PeriodoData = new DateTime(2020, 1, 1), EmpresaID = b.Empresa.ID + 1000,
                EstabelecimentoID = b.Estabelecimento.ID + 1000, EstabelecimentoGUID = b.Estabelecimento.GUID, FechamentoItem = new object[0] });
            using (var ctx = new EntitiesContext())
                new FechamentoServico(ctx, null, b.Empresa.GUID.ToString(), "tk").Sincroniza(b.Empresa, JsonConvert.DeserializeObject<Fechamento>(fechamento), null);
            using (var ctx = new EntitiesContext())
            {
                var salvo = ctx.Fechamento.Single(x => x.GUID == guid);
                // Both IDs are local: the company ID matches the company passed to Sincroniza, and
                // the establishment ID resolves through its GUID.
                Assert.Equal(new[] { b.Empresa.ID, b.Estabelecimento.ID }, new[] { salvo.EmpresaID, salvo.EstabelecimentoID });
            }
        }
    }
}
