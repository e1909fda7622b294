/*
 * Checks the objects SincronizadorExportar builds for the central API, plus one round trip through
 * the in-process ApiFalsa. In the round trip, Participante posts and the recorded requests show
 * the method, the bearer token and the body. A settable status turns that answer into an error.
 * The other tests call the ...Objeto builders directly and read the result as JSON through Json.
 * Each builder case pins down how an empty or missing value goes out, so a changed default shows
 * up here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json.Linq;
using ServiceExport;
using Xunit;

namespace Enterprise.Tests.Services
{
    /// <summary>What SincronizadorExportar (008_ServiceExport) builds and posts to the central API.</summary>
    public class SincronizadorExportarTests
    {
        /// <summary>
        /// Serialises a built object with Json.NET's default settings, so the keys the tests look
        /// up, such as "nome" or "CaixaGUID", are the member names of the built object.
        /// </summary>
        static JToken Json(object objeto) => JToken.FromObject(objeto);

        /// <summary>
        /// The exporter gets the address in the form Codificar gives it, and the token "tk", which
        /// reaches the API as "bearer tk".
        /// </summary>
        static SincronizadorExportar Exportar(string url) => new SincronizadorExportar(global::Infra.Security.Cryptography.Codificar(url), "tk");

        [Fact]
        public void Participante_posta_o_objeto_com_o_token_e_le_a_resposta()
        {
            using (var api = new ApiFalsa())
            {
                // The in-process API answers this body on this path; its retorno and id come back
                // as the result's fields, so id 5 is checked below.
                api.Rota("/api/SincronizaParticipante/Salvar", "{\"retorno\":true,\"mensagem\":\"ok\",\"id\":5}");
                var pessoa = new Pessoa { GUID = Guid.NewGuid(), Nome = "Ana" };

                var retorno = Exportar(api.Url).Participante(pessoa, "op-1");

                Assert.True(retorno.retorno);
                Assert.Equal(5, retorno.id);
                var pedido = api.Pedidos.Single();
                Assert.Equal("POST", pedido.Metodo);
                Assert.Equal("bearer tk", pedido.Autorizacao);
                var corpo = JObject.Parse(pedido.Corpo);
                // The body carries the person's GUID, its name and the operator string given as
                // second argument, under lower-case keys.
                Assert.Equal(pessoa.GUID.ToString(), (string)corpo["guid"]);
                Assert.Equal("Ana", (string)corpo["nome"]);
                Assert.Equal("op-1", (string)corpo["operadorGUID"]);

                // An API that answers with an error comes back as a message, not as an exception.
                api.Status = 500;
                var falha = Exportar(api.Url).Participante(pessoa, "op-1");
                Assert.False(falha.retorno);
                Assert.False(string.IsNullOrEmpty(falha.mensagem));
            }
        }

        [Fact]
        public void Participante_sem_nome_sem_logradouro_e_sem_listas()
        {
            // These builder tests give port 1 on the loopback address; they read only the built
            // objects and check no request.
            var exportar = Exportar("http://127.0.0.1:1");
            // An empty Nome is sent as "Participante criado sem nome", and a person with no
            // contacts or addresses sends null rather than an empty list.
            var vazio = Json(exportar.ParticipanteObjeto(new Pessoa { Nome = "" }, "u"));
            Assert.Equal("Participante criado sem nome", (string)vazio["nome"]);
            Assert.Equal(JTokenType.Null, vazio["contatos"].Type);
            Assert.Equal(JTokenType.Null, vazio["enderecos"].Type);

            var pessoa = new Pessoa { Nome = "Bia" };
            pessoa.PessoaContato.Add(new PessoaContato { Descricao = "9999" });
            pessoa.PessoaEndereco.Add(new PessoaEndereco { Logradouro = "" });
            pessoa.PessoaEndereco.Add(new PessoaEndereco { Logradouro = "Rua A" });
            var cheio = Json(exportar.ParticipanteObjeto(pessoa, "u"));
            Assert.Equal("Bia", (string)cheio["nome"]);
            Assert.Equal("9999", (string)cheio["contatos"][0]["descricao"]);
            // An empty Logradouro becomes "SEM LOGRADOURO" and the addresses keep their order, so
            // ["", "Rua A"] goes out as ["SEM LOGRADOURO", "Rua A"].
            Assert.Equal(new[] { "SEM LOGRADOURO", "Rua A" }, cheio["enderecos"].Select(e => (string)e["logradouro"]));
        }

        [Fact]
        public void Venda_numeroPedido_so_em_Compras_com_pedido_de_marketplace()
        {
            var exportar = Exportar("http://127.0.0.1:1");
            // Builds a sale with the given modality, movement MarketPlaceTipo and optional
            // marketplace order, and returns the numeroPedido the builder writes.
            Func<byte, byte?, MarketPlacePedido, string> numero = (modalidade, tipo, pedido) =>
            {
                var movimento = new Movimento { Codigo = "V-10", Modalidade = modalidade, MarketPlaceTipo = tipo };
                if (pedido != null) movimento.MarketPlacePedido.Add(pedido);
                return (string)Json(exportar.VendaEncerradasObjeto(movimento, "u"))["numeroPedido"];
            };
            var compras = (byte)global::Enumerador.Movimentacao.VendaModalidade.Compras;
            var loja = new MarketPlacePedido { MarketPlaceTipo = (byte)global::Enumerador.Movimentacao.MarketPlaceTipo.Loja, ReferenciaPequeno = "L1" };
            var ifood = new MarketPlacePedido { MarketPlaceTipo = (byte)global::Enumerador.Movimentacao.MarketPlaceTipo.Ifood, ReferenciaPequeno = "R77" };

            // Traced: in Compras with MarketPlaceTipo 0, a Loja order sends the sale's own Codigo
            // and an Ifood order sends its ReferenciaPequeno. A null MarketPlaceTipo, no order or
            // any other modality sends an empty string.
            Assert.Equal("V-10", numero(compras, 0, loja));
            Assert.Equal("R77", numero(compras, 0, ifood));
            Assert.Equal("", numero(compras, null, ifood));
            Assert.Equal("", numero(compras, 0, null));
            Assert.Equal("", numero((byte)(compras + 1), 0, ifood));
        }

        [Fact]
        public void Venda_nao_encerrada_vai_sem_pagamentos_e_marca_o_movimento()
        {
            var exportar = Exportar("http://127.0.0.1:1");
            var movimento = new Movimento { SincronizacaoTipo = 2 };
            movimento.MovimentoFormaPagamento.Add(new MovimentoFormaPagamento { Valor = 10 });

            // The third argument true builds the sale as not closed: no payments and
            // naoValidarExlusaoFormaPagamento (spelled so in the JSON) true. The Movimento passed
            // in is itself changed: its flag is set and its SincronizacaoTipo moves from 2 to
            // Insert.
            var aberta = Json(exportar.VendaEncerradasObjeto(movimento, "u", true));
            Assert.Empty(aberta["pagamentos"]);
            Assert.True((bool)aberta["naoValidarExlusaoFormaPagamento"]);
            Assert.True(movimento.SincronizacaoNaoValidarExclusaoFormaPagamento);
            Assert.Equal((byte)SincronizacaoTipoEnum.Insert, movimento.SincronizacaoTipo);

            // This call runs on the movement the first call changed; without the flag, the payment
            // of 10 is sent and the flag on the movement goes back to false.
            var encerrada = Json(exportar.VendaEncerradasObjeto(movimento, "u"));
            Assert.Equal(10m, (decimal)encerrada["pagamentos"].Single()["valor"]);
            Assert.False(movimento.SincronizacaoNaoValidarExclusaoFormaPagamento);
        }

        [Fact]
        public void TEF_codigo_de_controle_vazio_vai_como_zero_e_cancelado_nulo_como_falso()
        {
            var caixa = new Caixa { GUID = Guid.NewGuid() };
            var tefs = new List<MovimentoFormaPagamentoTEF>
            {
                new MovimentoFormaPagamentoTEF { Caixa = caixa, CodigoControle = "" },
                new MovimentoFormaPagamentoTEF { Caixa = caixa, CodigoControle = "123", Cancelado = true },
            };
            // An empty CodigoControle goes out as "0" and a Cancelado left null goes out as false;
            // each TEF carries its Caixa's GUID as caixaGuid.
            var json = Json(Exportar("http://127.0.0.1:1").TEFObjeto(tefs, "u"));
            Assert.Equal(new[] { "0", "123" }, json.Select(t => (string)t["codigoControle"]));
            Assert.Equal(new[] { false, true }, json.Select(t => (bool)t["cancelado"]));
            Assert.Equal(caixa.GUID.ToString(), (string)json[0]["caixaGuid"]);
        }

        [Fact]
        public void Auditoria_sem_caixa_vai_com_guid_de_caixa_vazio()
        {
            var dispositivo = new global::Models.Configuracao.Dispositivo { GUID = Guid.NewGuid() };
            var estabelecimento = new Estabelecimento { GUID = Guid.NewGuid() };
            var caixa = new Caixa { GUID = Guid.NewGuid() };
            var auditorias = new List<global::Models.Seguranca.Auditoria>
            {
                new global::Models.Seguranca.Auditoria { Dispositivo = dispositivo, Estabelecimento = estabelecimento },
                new global::Models.Seguranca.Auditoria { Dispositivo = dispositivo, Estabelecimento = estabelecimento, Caixa = caixa },
            };
            // An Auditoria with no Caixa sends an empty CaixaGUID; the keys here start with
            // capitals, unlike those of the other builders.
            var json = Json(Exportar("http://127.0.0.1:1").AuditoriaObjeto(auditorias, "u"));
            Assert.Equal(new[] { "", caixa.GUID.ToString() }, json.Select(a => (string)a["CaixaGUID"]));
            Assert.Equal(estabelecimento.GUID.ToString(), (string)json[0]["EstabelecimentoGUID"]);
        }
    }
}
