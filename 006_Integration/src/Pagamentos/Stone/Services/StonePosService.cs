using Integration.Pagamentos.Stone.Interfaces;
using Integration.Pagamentos.Stone.Models.Domains;
using Integration.Pagamentos.Stone.Models.List;
using Integration.Pagamentos.Stone.Models.Payloads;
using Integration.Pagamentos.Stone.Models.Responses;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;

namespace Integration.Pagamentos.Stone.Services
{
    /// <summary>
    /// Services derived from StoneBase share the token field and GetToken; each constructor fetches
    /// a token only while that field is still null or empty.
    /// </summary>
    public class StonePosService : StoneBase, IStonePOS
    {
        public StonePosService()
        {
            // Checked once per instance; the value is not refreshed later, so a token that expires
            // during the object's lifetime keeps being sent.
            if (string.IsNullOrEmpty(token))
            {
                GetToken();
            }
        }

        /// <summary>
        /// Enpoint responsável por validar o token do estabelecimento desejado e gerar o link de conexão para vincular o POS e a plataforma Siclos.
        /// </summary>
        /// <param name="pos">Dados do POS a vincular (número de série, id de referência e apelido do POS)</param>
        public StonePosResponse ActivePos(RegisterPos pos)
        {
            // Timeout -1 removes the client-side limit, so a stalled server blocks the calling
            // thread indefinitely.
            var client = new RestClient("https://api.siclospag.com.br/connect/v1/pos/activate-pos-link");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", $"Bearer {token}");
            request.AddHeader("Content-Type", "application/json");
            // Property names in RegisterPos are snake_case so the default serializer emits the
            // field names the endpoint expects without attributes.
            var requestBody = JsonConvert.SerializeObject(pos);
            request.AddParameter("application/json", requestBody, ParameterType.RequestBody);
            // Execute does not throw on HTTP errors; the body is deserialized whatever the status
            // code, and an empty body yields null.
            IRestResponse response = client.Execute(request);
            return JsonConvert.DeserializeObject<StonePosResponse>(response.Content);
        }
        /// <summary>
        /// Endpoint responsável por enviar informações referente as configurações de como utilizar os endpoints de vendas e configurações de tempo que a requisição fica ativa caso nenhuma ação for tomada sobre as mesmas.
        /// </summary>
        /// <param name="configuration">Parametros de configuração</param>
        public StoneConfigurationResponse ControlConfiguration(PosControlConfiguration configuration)
        {
            // Sends the whole PosControlConfiguration; the server echoes it back inside
            // pos_control_configuration on the response.
            var client = new RestClient("https://api.siclospag.com.br/connect/v1/pos/control-configuration");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", $"Bearer {token}");
            request.AddHeader("Content-Type", "application/json");
            var requestBody = JsonConvert.SerializeObject(configuration);
            request.AddParameter("application/json", requestBody, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            return JsonConvert.DeserializeObject<StoneConfigurationResponse>(response.Content);
        }
        /// <summary>
        /// Endpoint responsável por desconectar e desativar o POS da Stone do contexto da Siclos, ele não atende na interface interna do terminal, pois necessita de Token do estabelecimento para acessar e desconectar da Siclos.
        /// </summary>
        /// <param name="posId">Id Gerado pela Siclos para cada POS cadastrado no terminal. O valor usado no campo posId, pode ser recuperado em o endpoint que retorna dados de todos POS's.</param>
        public StonePosResponse DectivePos(string posId)
        {
            // posId is appended as a raw path segment with no encoding, so it must not contain
            // '/', '?' or spaces.
            var client = new RestClient("https://api.siclospag.com.br/connect/v1/pos/deactivate-pos-link/" + posId);
            client.Timeout = -1;
            var request = new RestRequest(Method.DELETE);
            // The DELETE carries no body; the Content-Type header is sent anyway and must not be
            // paired with a JSON parameter here.
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", $"Bearer {token}");
            IRestResponse response = client.Execute(request);
            return JsonConvert.DeserializeObject<StonePosResponse>(response.Content);
        }
        /// <summary>
        /// Enpoint responsável por retornar informações de todos os POS disponiveis, vinculados e na wishlist
        /// </summary>
        /// <param name="establishment">Id do estabelecimento.</param>
        public StonePosListResponse GetPosList(string establishment)
        {
            // Returns available, linked and wishlist terminals together; callers tell them apart
            // through PosLink.is_linked.
            var client = new RestClient("https://api.siclospag.com.br/connect/v1/pos/get-available-pos/" + establishment);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", $"Bearer {token}");
            // When the body cannot be parsed to an object, the default-constructed empty list is
            // not used; deserializing an empty body returns null.
            IRestResponse response = client.Execute(request);
            return JsonConvert.DeserializeObject<StonePosListResponse>(response.Content);
        }
    }
}
