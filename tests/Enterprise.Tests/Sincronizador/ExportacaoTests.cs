/*
 * Runs Principal.ExportarPendentes, the pass that sends pending records to the central API,
 * against the tests' till database and the in-process ApiFalsa. The constructor saves a company,
 * store, person, item and user, then a confirmed sale, a reversed sale and a document that share
 * that item. Each test sends them through a fresh SincronizadorExportar and reads the sync marks
 * back through a new EntitiesContext. The collection attribute makes xUnit run these tests one
 * after another with the other TillDatabase tests. Dispose removes only the user this instance
 * added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Services;
using Models;
using Models.Configuracao;
using Models.dbo;
using Models.Financeiro;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Movimentacao;
using ServiceExport;
using Sincronizador;
using Sincronizador.Services;
using Xunit;

namespace Enterprise.Tests.Sincronizador
{
    /// <summary>
    /// The sync pass the main timer's tick and Exportar run (Principal.ExportarPendentes), on a real
    /// Principal, the tests' till database and the in-process API.
    /// </summary>
    [Collection("TillDatabase")]
    public class ExportacaoTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own company, rows and
        /// Principal.
        /// </summary>
        readonly Empresa empresa = new Empresa { Nome = "Empresa exportação" };
        readonly Usuario usuario = new Usuario { Id = Guid.NewGuid().ToString(), Email = "caixa@exportacao.example" };
        readonly Movimento encerrada, estornada;
        readonly Documento documento;
        readonly Item item;
        /// <summary>
        /// Principal has its own EntityContext, while the test's rows are written through separate
        /// EntitiesContext instances, so it reads them from the database once they are saved.
        /// </summary>
        readonly Principal principal = new Principal(new EntityContext());

        public ExportacaoTests(Enterprise.Tests.TillDatabase.EntitiesDatabase database)
        {
            using (var ctx = new EntitiesContext())
            {
                ctx.Empresa.Add(empresa);
                // Saves happen in steps because EF sets ID on SaveChanges, and the later rows need
                // empresa.ID and estabelecimento.ID.
                ctx.SaveChanges();
                var estabelecimento = new Estabelecimento { Nome = "Loja", EmpresaID = empresa.ID };
                ctx.Estabelecimento.Add(estabelecimento);
                ctx.SaveChanges();
                var pessoa = new Pessoa { Nome = "Cliente", EmpresaID = empresa.ID };
                item = new Item { Nome = "Produto", EmpresaID = empresa.ID, BemEstabelecimentoID = estabelecimento.ID };
                ctx.Pessoa.Add(pessoa); ctx.Item.Add(item);
                usuario.UserName = usuario.Id; usuario.EmpresaID = empresa.ID; usuario.EstabelecimentoID = estabelecimento.ID;
                ctx.Users.Add(usuario);
                ctx.SaveChanges();

                // As VendaFechar leaves a sale, and as a reversal leaves one (GetVendasEstornadaFaltandoSincronizar).
                Func<short, byte, Movimento> venda = (natureza, situacao) => new Movimento
                {
                    Codigo = "V" + situacao, EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID,
                    Natureza = natureza, Situacao = situacao, Status = (byte)Movimento.MovimentoStatus.Finalizado, Emissao = DateTime.Now, Total = 10
                };
                // The confirmed Entrada sale with one item line and the reversed Saida sale are
                // the two Movimento rows the pass should send; the document shares the item, whose
                // GUID the sale and document bodies must contain.
                encerrada = venda((short)Movimento.NaturezaOperacao.Entrada, (byte)Movimento.SituacaoMovimento.Confirmado);
                encerrada.MovimentoItem.Add(new MovimentoItem { ItemID = item.ID, Sequencial = 1, Qde = 1, Valor = 10, ValorTotal = 10 });
                estornada = venda((short)Movimento.NaturezaOperacao.Saida, (byte)Movimento.SituacaoMovimento.Estornado);
                documento = new Documento { EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, Situacao = 4, Emissao = DateTime.Now, EntradaSaida = DateTime.Now,
                    Operacao = new Operacao { Nome = "Venda", Modelo = "65", EmpresaID = empresa.ID, Preco = new Preco { Nome = "Tabela", EmpresaID = empresa.ID } } };
                documento.DocumentoItem.Add(new DocumentoItem { ItemID = item.ID, ItemNome = "Produto", Quantidade = 1, Preco = 10 });
                ctx.Movimento.Add(encerrada); ctx.Movimento.Add(estornada); ctx.Documento.Add(documento);
                ctx.SaveChanges();
                // Principal is given the company and store after SaveChanges, when their IDs are
                // set.
                principal.empresa = empresa;
                principal.estabelecimento = estabelecimento;
            }
        }

        public void Dispose()
        {
            principal.Dispose();
            // The till's first user stands for other tests' imports: this one leaves.
            using (var ctx = new EntitiesContext())
            {
                ctx.Users.Remove(ctx.Users.Single(x => x.Id == usuario.Id));
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Each call builds a new exporter for the API's address, encoded as Codificar gives it,
        /// with token "tk", and runs one full pass for the user.
        /// </summary>
        void Exportar(ApiFalsa api) =>
            principal.ExportarPendentes(new SincronizadorExportar(global::Infra.Security.Cryptography.Codificar(api.Url), "tk"), usuario);

        [Fact]
        public void Uma_passagem_envia_venda_encerrada_estornada_e_documento_e_marca_cada_um()
        {
            using (var api = new ApiFalsa())
            {
                api.Rota("/api/SincronizaMovimento/SalvarVenda", "{\"retorno\":true,\"mensagem\":\"OK\",\"id\":71}");
                api.Rota("/api/SincronizaMovimento/EstornarVenda", "{\"retorno\":true,\"mensagem\":\"OK\",\"id\":72}");
                api.Rota("/api/SincronizaDocumento/SalvarDFe", "{\"retorno\":true,\"mensagem\":\"OK\"}");

                Exportar(api);

                var corpos = api.Pedidos.Select(p => p.Caminho + " " + p.Corpo).ToList();
                // One pass makes four requests, one per assertion below; the two SalvarVenda
                // bodies are told apart by the sale GUID each carries.
                Assert.Equal(4, corpos.Count);
                // The reversal re-sends its sale first.
                Assert.Single(corpos, c => c.StartsWith("/api/SincronizaMovimento/SalvarVenda") && c.Contains(encerrada.GUID.ToString()) && c.Contains(item.GUID.ToString()));
                Assert.Single(corpos, c => c.StartsWith("/api/SincronizaMovimento/SalvarVenda") && c.Contains(estornada.GUID.ToString()));
                Assert.Single(corpos, c => c.StartsWith("/api/SincronizaMovimento/EstornarVenda") && c.Contains(estornada.GUID.ToString()));
                Assert.Single(corpos, c => c.StartsWith("/api/SincronizaDocumento/SalvarDFe") && c.Contains(documento.GUID.ToString()) && c.Contains(item.GUID.ToString()));
                using (var ctx = new EntitiesContext())
                {
                    // Each movement maps to its SincronizacaoID when SincronizacaoStatus is 1,
                    // else to null. The closed sale keeps 71 from SalvarVenda. The reversed one
                    // ends with 72 from EstornarVenda, although its re-sent sale was also answered
                    // with 71.
                    Assert.Equal(new long?[] { 71, 72 }, new[] { encerrada.ID, estornada.ID }.Select(id => ctx.Movimento.Find(id)).Select(m => m.SincronizacaoStatus == 1 ? m.SincronizacaoID : null));
                    Assert.Equal(1, ctx.Documento.Find(documento.ID).SincronizacaoStatus);
                }

                // A second pass adds no request, so records marked as sent are no longer picked
                // up.
                Exportar(api);
                Assert.Equal(4, api.Pedidos.Count);
            }
        }

        [Fact]
        public void Venda_recusada_fica_pendente_e_o_motivo_vai_ao_log()
        {
            using (var api = new ApiFalsa())
            {
                api.Rota("/api/SincronizaMovimento/SalvarVenda", "{\"retorno\":false,\"mensagem\":\"Venda recusada pelo servidor\"}");

                Exportar(api);

                using (var ctx = new EntitiesContext())
                {
                    var venda = ctx.Movimento.Find(encerrada.ID);
                    // A refused sale keeps status 0 and no SincronizacaoID, and the server's
                    // reason is logged with Situacao 1 behind the prefix "Venda encerrada: ".
                    Assert.Equal(new object[] { (byte)0, null }, new object[] { venda.SincronizacaoStatus, venda.SincronizacaoID });
                    Assert.Contains(ctx.SincronizadorLog.Where(x => x.EmpresaID == empresa.ID && x.Situacao == 1).Select(x => x.Mensagem).ToList(),
                        m => m == "Venda encerrada: Venda recusada pelo servidor");
                }
            }
        }

        /// <summary>An account of the chart, without a counterpart.</summary>
        public static long PlanoConta(EntitiesContext ctx, int empresaId)
        {
            // DbSet.Add returns the entity it adds, so its ID read after SaveChanges is the one
            // the database assigned.
            var plano = ctx.PlanoConta.Add(new PlanoConta { GUID = Guid.NewGuid(), Inclusao = DateTime.Now, Edicao = DateTime.Now, EmpresaID = empresaId, Analitica = true });
            ctx.SaveChanges();
            return plano.ID;
        }

        [Fact]
        public void Venda_fechada_no_caixa_e_a_fechada_pelo_romaneio_estao_entre_as_encerradas_a_enviar()
        {
            using (var ctx = new EntitiesContext())
            {
                // These are the rows set up for the two closing calls below: a control panel whose
                // VendaPlanoContaID is the new account, a Caixa for the sale's person with its
                // FrenteCaixa and ContaFinanceira, and a Dinheiro payment form.
                var conta = new ContaFinanceira { EmpresaID = empresa.ID, Nome = "Caixa" };
                var planoID = PlanoConta(ctx, empresa.ID);
                ctx.PainelControle.Add(new PainelControle { EmpresaID = empresa.ID, PainelControleMovimentacao = new PainelControleMovimentacao { VendaPlanoContaID = planoID } });
                ctx.Caixa.Add(new Caixa { EmpresaID = empresa.ID, PessoaID = encerrada.PessoaID, ContaFinanceira = conta, Inicio = DateTime.Today,
                    FrenteCaixa = new FrenteCaixa { EmpresaID = empresa.ID, Numero = "1", Nome = "Caixa 1", ContaFinanceira = conta } });
                var dinheiro = new FormaPagamento { EmpresaID = empresa.ID, Nome = "Dinheiro" };
                // Both movements start with no Situacao or Status set; one is closed at the
                // counter, the other inside the romaneio.
                Func<Movimento> aberta = () => new Movimento { EmpresaID = empresa.ID, EstabelecimentoID = encerrada.EstabelecimentoID, PessoaID = encerrada.PessoaID,
                    Natureza = (short)Movimento.NaturezaOperacao.Entrada, Emissao = DateTime.Now, Total = 10 };
                var balcao = aberta();
                var romaneio = new Romaneio { EmpresaID = empresa.ID, PessoaID = encerrada.PessoaID, RomaneioItem = { new RomaneioItem { Movimento = aberta() } } };
                ctx.FormaPagamento.Add(dinheiro); ctx.Movimento.Add(balcao); ctx.Romaneio.Add(romaneio);
                ctx.SaveChanges();
                // Only this in-memory user changes, and it is not saved: it now has the same
                // PessoaID as the Caixa above and is passed to both closing calls.
                usuario.PessoaID = encerrada.PessoaID;
                var repositorio = new MovimentoRepository(ctx);

                balcao.MovimentoFormaPagamento.Add(new MovimentoFormaPagamento { FormaPagamentoID = dinheiro.ID, Valor = 10 });
                repositorio.VendaFechar(balcao, usuario);
                // The romaneio closes with one cash payment of 10 for its movements, through
                // RomaneioRepository on the same context.
                new RomaneioRepository(ctx).MovimentosFechar(romaneio.ID, new List<MovimentoFormaPagamento> { new MovimentoFormaPagamento { FormaPagamentoID = dinheiro.ID, Valor = 10, Total = 10 } }, usuario);

                // Nothing is posted here; the test checks only that both IDs are in the list of
                // closed sales still to sync. The romaneio's movement got its ID on the earlier
                // save.
                var enviadas = repositorio.GetVendasEncerradaFaltandoSincronizar(empresa.ID).Select(m => m.ID).ToList();
                Assert.Contains(balcao.ID, enviadas);
                Assert.Contains(romaneio.RomaneioItem.Single().MovimentoID, enviadas);
            }
        }
    }
}
