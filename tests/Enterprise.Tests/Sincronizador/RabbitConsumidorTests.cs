using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Enterprise.Tests.Services;
using Models;
using Models.Configuracao;
using Models.dbo;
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
                // The control panel the consumer reads its address from, as the import brings it.
                if (!ctx.PainelControle.Any())
                    ctx.PainelControle.Add(new PainelControle
                    {
                        EmpresaID = empresa.ID,
                        PainelControleMovimentacao = new PainelControleMovimentacao { CaixaSincronizacaoAutomatica = true, CaixaSincronizacaoRabbit = "amqp://guest:guest@127.0.0.1:5672/" }
                    });
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Publishes one message to this till's queue, starts the sync as Iniciar does (with what Load sets),
        /// waits until pronto holds, stops it as Parar does and returns the messages left in the queue.
        /// </summary>
        uint Consumir(string routingKey, string corpo, Func<EntitiesContext, bool> pronto)
        {
            var fila = estabelecimento.GUID.ToString();
            var cultura = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pt-BR");
            using (var api = new ApiFalsa(new Uri(ConfigurationManager.AppSettings["EnderecoVerificaInternet"]).Port))
            using (var conexao = new ConnectionFactory { Uri = new Uri("amqp://guest:guest@127.0.0.1:5672/") }.CreateConnection())
            using (var canal = conexao.CreateModel())
            using (var principal = new Principal(new EntityContext())
            {
                parametros = new global::Models.Pdv.Parametro(), empresa = empresa, estabelecimento = estabelecimento,
                empresaGUID = empresa.GUID.ToString(), estabelecimentoGUID = fila, caminhoServidor = api.Url, token = "tk"
            })
            {
                try
                {
                    api.Rota("/", "");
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
    }
}
