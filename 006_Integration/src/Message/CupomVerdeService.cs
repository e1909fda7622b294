/*
 * Sends invoice XML to an external receipt service and cancels receipts there, over HTTPS with an
 * API key header. The constructor fixes the base URL once, for either the test or the production
 * environment. Upload and Cancelar each append their own path to that URL. Both methods wrap the
 * whole call in try/catch, so a caller always gets a result object rather than an exception. On
 * HTTP 200 they set Success; on any other status, or on an exception, Message holds the service's
 * error text or the converted exception.
 */
using Infra.Resource;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using System.Text;

namespace Integration.Message
{
    public class CupomVerdeService
    {
        private const string TOKEN = "YOUR_CUPOM_VERDE_API_KEY";
        private const string BASE_URL_PRODUCAO = "https://api.cupomverde.com.br/api/prod";
        private const string BASE_URL_HOMOLOGACAO = "https://api.cupomverde.com.br/api/hom";
        /// <summary>
        /// Base URL chosen in the constructor; every request path is appended to it.
        /// </summary>
        private string _url;

        /// <summary>
        /// Passing true selects the test environment; the default false selects production.
        /// </summary>
        public CupomVerdeService(bool homologacao = false)
        {

            if (homologacao)
            {
                _url = BASE_URL_HOMOLOGACAO;
            }
            else
            {
                _url = BASE_URL_PRODUCAO;
            }

        }

        /// <summary>
        /// Envia o xml da nota fiscal para registrar na carteira do cliente o cupom verde.
        /// <param name="xml">XML da nota fiscal no formato string.</param>
        /// </summary>
        public GenericResult<CupomVerdeOKViewModel> Upload(string xml, string cpf)
        {
            // Only the 200 branch fills Result and sets Success, so every other path returns with
            // Success untouched and Message set.
            var result = new GenericResult<CupomVerdeOKViewModel>();
            try
            {
                // UTF-8 keeps non-ASCII characters intact, so an accented XML declared as UTF-8
                // round-trips.
                var xmlBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(xml));
                // The XML travels Base64-encoded inside JSON next to the CPF as given, e.g. "<a/>"
                // becomes "PGEvPg==".
                var requestBody = JsonConvert.SerializeObject(new { xml = xmlBase64, cpf = cpf });
                // This is a process-wide setting, so it also applies to any other connection
                // opened afterwards in the same application.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var client = new RestClient(_url + "/v2/integracao/upload");
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("x-api-key", TOKEN);
                // RestSharp uses a RequestBody parameter's name as the content type, so this sends
                // requestBody as the raw JSON body.
                request.AddParameter("application/json", requestBody, ParameterType.RequestBody);
                var response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    result.Result = JsonConvert.DeserializeObject<CupomVerdeOKViewModel>(response.Content);
                    result.Success = true;
                }
                else
                {
                    // Any non-200 status is read as the service's error JSON; if that parsing
                    // throws or gives nothing to read, the exception ends in the catch below.
                    var msg = JsonConvert.DeserializeObject<CupomVerdeErroViewModel>(response.Content);
                    // An UnauthorizedError name replaces the service's text with a fixed request
                    // to get in touch to obtain the feature.
                    if (msg.name == "UnauthorizedError") {
                        result.Message = "Por gentileza entre em contato para solicitar o cupom verde.";
                        return result;
                    }
                    result.Message = msg.message;
                    return result;
                }
            }
            catch (Exception e)
            {
                // Exceptions from building, sending or parsing all end here, converted to message
                // text by the helper.
                result.Message = InnerException.Exception(e, false);
            }
            return result;
        }

        /// <summary>
        /// Cancela o cupom verde registrado para a nota fiscal informada.
        /// <param name="chave">Chave da Nota Fiscal</param>
        /// </summary>
        public GenericSimpleResult Cancelar(string chave)
        {
            var result = new GenericSimpleResult();
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // The invoice key is placed into the path as given, and the POST carries no body.
                var client = new RestClient(_url + $"/v2/integracao/cancelamentos/{chave}");
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("x-api-key", TOKEN);
                var response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    result.Success = true;
                }
                else
                {
                    // Only the message field of the error JSON reaches the caller; code and name
                    // are not used here.
                    var msg = JsonConvert.DeserializeObject<CupomVerdeErroViewModel>(response.Content);
                    result.Message = msg.message;
                }
            }
            catch (Exception e)
            {
                result.Message = InnerException.Exception(e, false);
            }
            return result;
        }
    }
}
