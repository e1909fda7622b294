/*
 * Client for a messaging gateway reached through a caller-supplied baseUrl: check server status
 * for a token, log an instance out, send a text with an optional attached file, and upload a file
 * as base64. Each method builds a RestClient for one endpoint and executes it synchronously. A 200
 * body is deserialized into the matching view model; any other status puts the description and
 * body into Message. Exceptions are caught and returned as a prefixed Message instead of thrown.
 */
using Infra.Resource;
using Models.Configuracao;
using Newtonsoft.Json;
using RestSharp;

using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net;

using ViewModels.Integration;

namespace Integration.Message
{
    public class BWSService
    {

        #region .: Status Whatsapp :.

        /// <summary>
        /// The token is appended as the last path segment; Success is set on any 200 whose body
        /// deserializes.
        /// </summary>
        public GenericResult<BWSStatusViewModel> Status( string baseUrl, string token) {
            var resultado = new GenericResult<BWSStatusViewModel>();

            try {
                var client = new RestClient(baseUrl + "/wappservice/api/tsm/StatusServer/" + token);
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json");
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK) {
                    resultado.Result = JsonConvert.DeserializeObject<BWSStatusViewModel>(response.Content);
                    resultado.Success = true;
                }
                else {
                    resultado.Message = response.StatusDescription + " - " + response.Content;
                }
            }
            catch (Exception ex) {
                resultado.Message = "Erro ao ler status: " + InnerException.Exception(ex, false);
            }

            return resultado;
        }

        #endregion

        #region .: Deslogar Whatsapp :.

        /// <summary>
        /// Uses a path under /api rather than /wappservice. On a 200 the body is deserialized into
        /// Result; otherwise Message holds the status and body.
        /// </summary>
        public GenericResult<BWSDeslogarWhatsappViewModel> DeslogarWhatsapp(string baseUrl, string token) {
            var resultado = new GenericResult<BWSDeslogarWhatsappViewModel>();

            try {
                var client = new RestClient(baseUrl + "/api/instancia/deslogar/" + token);
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json");
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK) {
                    resultado.Result = JsonConvert.DeserializeObject<BWSDeslogarWhatsappViewModel>(response.Content);
                }
                else {
                    resultado.Message = response.StatusDescription + " - " + response.Content;
                }
            }
            catch (Exception ex) {
                resultado.Message = "Erro ao deslogar: " + InnerException.Exception(ex, false);
            }

            return resultado;
        }

        #endregion

        #region .: Enviar Mensagem :.

        /// <summary>
        /// idupload is optional; when given, the message is sent with a file reference.
        /// </summary>
        public GenericResult<BWSSendViewModel> EnviarMensagem(string baseUrl, string token, string numero, string mensagem, string idupload = null) {
            var resultado = new GenericResult<BWSSendViewModel>();

            try {
                // The 55 prefix is added here, so callers pass numero without it: a number d is
                // sent as "55" followed by d.
                numero = "55" + numero;

                dynamic paran = null;
                // Without idupload the body is a one-element list of BWSSemUploadViewModel; with
                // it, BWSViewModel carries idupload as arquivoToken. Both are serialized to a JSON
                // string before being attached.
                if (string.IsNullOrEmpty(idupload)) {
                    var parans = new List<BWSSemUploadViewModel>() {
                        new BWSSemUploadViewModel() {
                            target_id = numero,
                            message = mensagem
                        }
                    };

                    paran = JsonConvert.SerializeObject(parans);
                }
                else {
                    var parans = new List<BWSViewModel>() {
                        new BWSViewModel() {
                            target_id = numero,
                            message = mensagem,
                            arquivoToken = idupload
                        }
                    };

                    paran = JsonConvert.SerializeObject(parans);
                }

                var url = baseUrl + "/wappservice/api/tsm/requestsendto/" + token;

                var client = new RestClient(url);
                var request = new RestRequest(Method.POST);

                request.AddParameter("application/json", paran, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK) {
                    resultado.Result = JsonConvert.DeserializeObject<BWSSendViewModel>(response.Content);
                    // A 200 alone does not mean success: the reply's sent field must equal
                    // "SUCESS" exactly, otherwise Message gets the status and raw body.
                    if (resultado.Result.sent == "SUCESS") {
                        resultado.Success = true;
                    } else {
                        resultado.Message = response.StatusDescription + " - " + response.Content;
                    }
                }
                else {
                    resultado.Message = response.StatusDescription + " - " + response.Content;
                }
            }
            catch (Exception ex) {
                resultado.Message = "Erro ao logar: " + InnerException.Exception(ex, false);
            }

            return resultado;
        }

        #endregion

        #region .: Upload arquivo :.

        /// <summary>
        /// Posts nome and base64 as a JSON object to /api/arquivo/salvar; any 200 reply counts as
        /// success and is deserialized into Result.
        /// </summary>
        public GenericResult<BWSUploadViewModel> Upload(string baseUrl, string nomeArquivo, string base64) {
            var resultado = new GenericResult<BWSUploadViewModel>();

            try {
                var parans = new {
                    nome = nomeArquivo,
                    base64 = base64
                };

                var json = JsonConvert.SerializeObject(parans);

                var url = baseUrl + "/api/arquivo/salvar";

                var client = new RestClient(url);
                var request = new RestRequest(Method.POST);
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK) {
                    resultado.Result = JsonConvert.DeserializeObject<BWSUploadViewModel>(response.Content);
                    resultado.Success = true;
                }
                else {
                    resultado.Message = response.StatusDescription + " - " + response.Content;
                }
            }
            catch (Exception ex) {
                resultado.Message = "Erro ao logar: " + InnerException.Exception(ex, false);
            }

            return resultado;
        }

        #endregion

    }

}
