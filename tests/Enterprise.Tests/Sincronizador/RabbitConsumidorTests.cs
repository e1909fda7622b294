using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ApiCentral;
using Enterprise.Tests.Services;
using Infra.Security;
using Models;
using Models.Configuracao;
using Models.dbo;
using Models.Estoque;
using Models.Movimentacao;
using RabbitMQ.Client;
using Sincronizador;
using Sincronizador.Services;
using Xunit;

namespace Enterprise.Tests.Sincronizador
{
    /// <summary>
    /// Iniciar's RabbitMQ import (Principal.rabbit) on a real Principal, against the project's RabbitMQ node
    /// (.ci/rabbit-start) and the tests' till database. The test plays the central server: it binds the till's
    /// queue to amq.direct with the message's routing key and publishes there.
    /// </summary>
    [Collection("TillDatabase")]
    public class RabbitConsumidorTests
    {
        readonly Empresa empresa = new Empresa { Nome = "Empresa" };
        readonly Estabelecimento estabelecimento;

        public RabbitConsumidorTests(Enterprise.Tests.TillDatabase.EntitiesDatabase database)
        {
            using (var ctx = new EntitiesContext())
            {
                ctx.Empresa.Add(empresa);
                ctx.SaveChanges();
                ctx.Estabelecimento.Add(estabelecimento = new Estabelecimento { Nome = "Loja", EmpresaID = empresa.ID });
                // The control panel the consumer reads its address from (the first, as Principal reads it), as the import brings it.
                var painel = ctx.PainelControle.FirstOrDefault() ?? ctx.PainelControle.Add(new PainelControle { EmpresaID = empresa.ID });
                painel.PainelControleMovimentacao = painel.PainelControleMovimentacao ?? new PainelControleMovimentacao();
                painel.PainelControleMovimentacao.CaixaSincronizacaoAutomatica = true;
                painel.PainelControleMovimentacao.CaixaSincronizacaoRabbit = "amqp://guest:guest@127.0.0.1:5672/";
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Publishes one message to this till's queue, starts the sync as Iniciar does (with what Load sets),
        /// waits until pronto holds, stops it as Parar does and returns the messages left in the queue. Given the
        /// central API's address, the till logs in there first (as user "caixa", password "s3nha").
        /// </summary>
        uint Consumir(string routingKey, string corpo, Func<EntitiesContext, bool> pronto, string caminhoServidor = null)
        {
            var fila = estabelecimento.GUID.ToString();
            var cultura = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pt-BR");
            using (var api = new ApiFalsa(new Uri(ConfigurationManager.AppSettings["EnderecoVerificaInternet"]).Port))
            using (var conexao = new ConnectionFactory { Uri = new Uri("amqp://guest:guest@127.0.0.1:5672/") }.CreateConnection())
            using (var canal = conexao.CreateModel())
            using (var principal = new Principal(new EntityContext())
            {
                parametros = new global::Models.Pdv.Parametro { UsuarioEmail = "caixa", UsuarioSenha = Cryptography.Codificar("s3nha") }, empresa = empresa, estabelecimento = estabelecimento,
                empresaGUID = empresa.GUID.ToString(), estabelecimentoGUID = fila, caminhoServidor = caminhoServidor ?? api.Url, token = "tk"
            })
            {
                try
                {
                    api.Rota("/", "");
                    if (caminhoServidor != null) Assert.True((bool)PrincipalTests.Chamar(principal, "login"));
                    canal.QueueDeclare(fila, false, false, false, null);
                    canal.QueueBind(fila, "amq.direct", routingKey);
                    canal.BasicPublish("amq.direct", routingKey, null, Encoding.UTF8.GetBytes(corpo));

                    Control.CheckForIllegalCrossThreadCalls = false;
                    principal.IniciarSincronizador();
                    Esperar(() => { using (var ctx = new EntitiesContext()) return pronto(ctx); });

                    PrincipalTests.Chamar(principal, "PararSincronizador");
                    // The consumer leaves its connection once it sees the flag cleared; an unacked message would go back to the queue.
                    Esperar(() => canal.QueueDeclarePassive(fila).ConsumerCount == 0);
                    return canal.QueueDeclarePassive(fila).MessageCount;
                }
                finally
                {
                    canal.QueueDelete(fila);
                    CultureInfo.DefaultThreadCurrentCulture = cultura;
                }
            }
        }

        static void Esperar(Func<bool> condicao)
        {
            for (var i = 0; i < 300 && !condicao(); i++)
                Thread.Sleep(100);
            Assert.True(condicao());
        }

        [Fact]
        public void Produto_publicado_na_fila_do_caixa_e_importado_e_confirmado()
        {
            var guid = Guid.NewGuid();
            var restantes = Consumir("produto", "[{\"GUID\":\"" + guid + "\",\"Nome\":\"Produto da fila\",\"InclusaoFormatado\":\"2020-01-13 03:04:05\",\"EdicaoFormatado\":\"2020-01-13 03:04:05\"}]",
                ctx => ctx.Item.Any(x => x.GUID == guid));

            Assert.Equal(0u, restantes);
            using (var ctx = new EntitiesContext())
            {
                var item = ctx.Item.Single(x => x.GUID == guid);
                Assert.Equal("Produto da fila", item.Nome);
                Assert.Equal(empresa.ID, item.EmpresaID);
            }
        }

        [Fact]
        public void Routing_key_desconhecida_e_registrada_como_erro_e_confirmada()
        {
            var restantes = Consumir("desconhecida", "[]",
                ctx => ctx.SincronizadorLog.Any(x => x.EstabelecimentoID == estabelecimento.ID && x.Situacao == 1 && x.Mensagem == "Não encontrato routingkey: desconhecida"));

            Assert.Equal(0u, restantes);
        }

        [Fact]
        public void Mensagem_cuja_importacao_falha_vai_para_MensagemFila_e_e_confirmada()
        {
            var corpo = "produto sem JSON " + Guid.NewGuid();
            var restantes = Consumir("produto", corpo, ctx => ctx.MensagemFila.Any(x => x.JSON == corpo && x.Tela == "produto"));

            Assert.Equal(0u, restantes);
        }

        [Fact]
        public void Plano_de_conta_e_filho_sem_contrapartida_sao_importados_e_confirmados()
        {
            Guid pai = Guid.NewGuid(), filho = Guid.NewGuid();
            var restantes = Consumir("planoconta", "[{\"GUID\":\"" + pai + "\",\"Codigo\":\"1\",\"Nome\":\"Receitas Operacionais\",\"InclusaoFormatado\":\"13/01/2024 08:00:00\"," +
                "\"EdicaoFormatado\":\"13/01/2024 08:00:00\"},{\"GUID\":\"" + filho + "\",\"Codigo\":\"1.01\",\"Nome\":\"Vendas no caixa (PDV)\",\"PlanoContaOrigemGUID\":\"" + pai +
                "\",\"InclusaoFormatado\":\"13/01/2024 08:00:00\",\"EdicaoFormatado\":\"13/01/2024 08:00:00\"}]", ctx => ctx.PlanoConta.Any(x => x.GUID == filho));

            Assert.Equal(0u, restantes);
            using (var ctx = new EntitiesContext())
                Assert.Equal(ctx.PlanoConta.Single(x => x.GUID == pai).ID, ctx.PlanoConta.Single(x => x.GUID == filho).PlanoContaOrigemID);
        }

        /// <summary>A product and a sector of this till's company and establishment, saved.</summary>
        void ProdutoESetor(Guid produto, Guid setor)
        {
            using (var ctx = new EntitiesContext())
            {
                ctx.Item.Add(new Item { GUID = produto, Nome = "Produto", EmpresaID = empresa.ID, BemEstabelecimentoID = estabelecimento.ID });
                ctx.Setor.Add(new Setor { GUID = setor, Nome = "Setor", EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID });
                ctx.SaveChanges();
            }
        }

        [Fact]
        public void Estoque_com_natureza_0_e_importado_com_natureza_e_emissao_que_a_api_tem_e_confirmado()
        {
            Guid movimento = Guid.NewGuid(), produto = Guid.NewGuid(), setor = Guid.NewGuid();
            ProdutoESetor(produto, setor);
            // The central API's stand-in with this company, its user and the movement as the server holds it.
            var pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, "SincronizaEmpresa.json"), "[{\"GUID\":\"" + empresa.GUID + "\"}]");
            File.WriteAllText(Path.Combine(pasta, "SincronizaUsuario.json"), "[{\"UserName\":\"caixa\"}]");
            File.WriteAllText(Path.Combine(pasta, "SincronizaEstoque.json"), "[{\"Guid\":\"" + Guid.NewGuid() + "\",\"Natureza\":1},{\"Guid\":\"" + movimento + "\",\"Natureza\":-1,\"Emissao\":\"14/02/2024 10:30:00\"}]");
            var url = "http://127.0.0.1:" + ApiFalsa.PortaLivre();
            using (new ServidorApi(pasta, "s3nha", url))
            {
                var restantes = Consumir("produtoatualizarestoque", "[{\"Guid\":\"" + movimento + "\",\"EstabelecimentoGuid\":\"" + estabelecimento.GUID + "\",\"ItemGuid\":\"" + produto +
                    "\",\"SetorGuid\":\"" + setor + "\",\"Natureza\":0,\"Quantidade\":2,\"Emissao\":\"13/02/2024 09:00:00\"}]", ctx => ctx.Estoque.Any(x => x.GUID == movimento), url);

                Assert.Equal(0u, restantes);
            }
            using (var ctx = new EntitiesContext())
            {
                var estoque = ctx.Estoque.Single(x => x.GUID == movimento);
                Assert.Equal(-1, estoque.Natureza);
                Assert.Equal(new DateTime(2024, 2, 14, 10, 30, 0), estoque.Emissao);
            }
        }

        [Fact]
        public void Estoque_com_dois_movimentos_do_mesmo_produto_e_setor_deixa_uma_linha_de_estoque()
        {
            Guid produto = Guid.NewGuid(), setor = Guid.NewGuid(), ultimo = Guid.NewGuid();
            ProdutoESetor(produto, setor);
            var movimento = "{{\"Guid\":\"{0}\",\"EstabelecimentoGuid\":\"" + estabelecimento.GUID + "\",\"ItemGuid\":\"" + produto + "\",\"SetorGuid\":\"" + setor +
                "\",\"Natureza\":{1},\"Quantidade\":{2},\"Emissao\":\"13/02/2024 09:15:30\"}}";
            var restantes = Consumir("produtoatualizarestoque", "[" + string.Format(movimento, Guid.NewGuid(), 1, 9) + "," + string.Format(movimento, ultimo, -1, 4) + "]",
                ctx => ctx.Estoque.Any(x => x.GUID == ultimo));

            Assert.Equal(0u, restantes);
            using (var ctx = new EntitiesContext())
            {
                var itemEstoque = ctx.ItemEstoque.Single(x => x.Item.GUID == produto);
                Assert.Equal(5m, itemEstoque.Qtde);
                Assert.Equal(5m, itemEstoque.Qtde1);
            }
        }
    }
}
