/*
 * Sends a delivery request for a sales movement to a courier service whose URL and credentials
 * come from a marketplace record. Solicitacao reads the customer's contact and address, decodes
 * the stored credentials and fills the header and data view models. It then posts them as JSON and
 * interprets the reply's first message. The view-model classes below define the request and reply
 * JSON shapes field for field.
 */
using System;
using Infra.Resource;
using Infra.Security;
using Models.Movimentacao;
using Models.Seguranca;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using System.Net;
using System.Net.Mail;
using static System.Net.WebRequestMethods;

namespace Integration.Logistica
{
    public class TemEntregaService
    {
        /// <summary>
        /// On success, Message carries the delivery code returned by the service instead of a text.
        /// </summary>
        public GenericSimpleResult Solicitacao(Movimento movimento, Models.Movimentacao.MarketPlace marketPlace, string entregador, Usuario usuario)
        {
            GenericSimpleResult gr = new GenericSimpleResult();

            try
            {
                // A mobile number is preferred over a landline; when neither exists, the phone is
                // simply left out of the notes.
                Models.dbo.PessoaContato contato = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.ContatoTipo.Celular);
                if (contato == null)
                {
                    contato = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.ContatoTipo.Telefone);
                }

                Models.dbo.PessoaEndereco endereco = movimento.Pessoa.EnderecoEntregaOuPrincipalObjeto;
                if (endereco == null)
                {
                    gr.Message = "Endereço do participante não encontrado";
                    return gr;
                }

                // The marketplace stores both values encoded: the decoded Usuario goes to
                // empresaid and the decoded Senha to clienteid.
                string chave = Cryptography.Decodificar(marketPlace.Usuario);
                string senha = Cryptography.Decodificar(marketPlace.Senha);

                TemEntregaViewModel pedido = new TemEntregaViewModel();
                pedido.header = new TemEntregaHeaderViewModel();
                pedido.header.empresaid = chave;
                pedido.header.clienteid = senha;
                pedido.header.requisicao = "solicitar";

                pedido.dados = new TemEntregaDadosViewModel();
                pedido.dados.veiculo = "M";
                pedido.dados.descricao = "Criado via integração";
                pedido.dados.notas = "";
                pedido.dados.origem = usuario.Estabelecimento.Nome;
                pedido.dados.destino = movimento.Pessoa.ApelidoOuNome;
                // A null PrevisaoEntrega makes .Value throw InvalidOperationException, which the
                // catch below turns into the message.
                pedido.dados.data_entrega = movimento.PrevisaoEntrega.Value.ToString("yyyy-MM-dd");
                pedido.dados.hora_entrega = movimento.PrevisaoEntrega.Value.ToString("HH:mm:ss");
                pedido.dados.responsavel_coleta = usuario.Pessoa.ApelidoOuNome;
                pedido.dados.responsavel_entrega = entregador;
                pedido.dados.endereco_coleta = usuario.Estabelecimento.EnderecoCompletoMapa;
                pedido.dados.endereco_entrega = endereco.EnderecoMapaFormatado;

                // The code and formatted total always appear, followed by the observation and
                // phone when present, each separated by a space.
                string obs = $"Código: {movimento.Codigo} Total: {movimento.TotalFormatado}";
                if (!string.IsNullOrEmpty(movimento.Observacao))
                {
                    obs += $" {movimento.Observacao}";
                }
                if (contato != null)
                {
                    obs += $" Telefone: {contato.Descricao}";
                }

                pedido.dados.observacao = obs;

                string json = JsonConvert.SerializeObject(pedido);

                // This sets TLS 1.2 process-wide, not just for this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var client = new RestClient($"{marketPlace.Url}/api/v2/entregas/");
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json;charset=UTF-8");
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    TemEntregaRetornoViewModel ret = JsonConvert.DeserializeObject<TemEntregaRetornoViewModel>(response.Content);

                    // Only the first reply message is checked; an empty msg list makes the index
                    // throw, and the catch reports it.
                    string msg = ret.msg[0];
                    if (msg == "OK")
                    {
                        gr.Success = true;
                        gr.Message = ret.cod;
                    }
                    else
                    {
                        gr.Message = msg;
                    }
                }
                else
                {
                    // For any non-200 status, the raw body is the whole error message.
                    gr.Message = response.Content;
                }
            }
            catch (Exception ex)
            {
                gr.Message = InnerException.Exception(ex, false);
            }

            return gr;
        }
    }

    public class TemEntregaRetornoViewModel
    {
        /// <summary>
        /// msg starts as an empty list, so it is never null when the reply omits that field.
        /// </summary>
        public TemEntregaRetornoViewModel()
        {
            msg = new List<string>();
        }

        public string cod { get; set; }
        public List<string> msg { get; set; }
    }

    public class TemEntregaViewModel
    {
        public TemEntregaHeaderViewModel header { get; set; }
        public TemEntregaDadosViewModel dados { get; set; }
    }

    public class TemEntregaHeaderViewModel
    {
        public string empresaid { get; set; }
        public string clienteid { get; set; }
        public string requisicao { get; set; }
    }

    public class TemEntregaDadosViewModel
    {
        public string descricao { get; set; }
        public string origem { get; set; }
        public string destino { get; set; }
        public string notas { get; set; }
        public string observacao { get; set; }
        public string data_entrega { get; set; }
        public string hora_entrega { get; set; }
        public string responsavel_coleta { get; set; }
        public string responsavel_entrega { get; set; }
        public string endereco_coleta { get; set; }
        public string endereco_entrega { get; set; }
        public string veiculo { get; set; }
    }
}
