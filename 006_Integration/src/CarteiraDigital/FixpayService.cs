/*
 * Wraps one PIX provider's REST API: create a charge, read its QR code, read its status, and list
 * transactions in a date range. Each method sends a GET or POST through RestClientBase, with the
 * token as a Bearer header. A 200 reply without a top-level error field is deserialized into
 * Result and sets Success; a 200 with that field copies the error to Message; any other status
 * puts the status description and body into Message. Request, Response and StatusCode are then
 * copied from the client. Exceptions become a Message with a per-method prefix.
 */
using System;
using System.Net;
using ViewModels.Integration;
using Infra.Resource;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Integration.CarteiraDigital
{
    public class FixpayService
    {
        /// <summary>
        /// URL serves the charge, QR and status calls; URL_API serves only the date-range query.
        /// </summary>
        private const string URL = "https://pix.fixpay.com.br:3467/v1/";
        private const string URL_API = "https://apis.fixpay.com.br/v2/";

        /// <summary>
        /// referencia goes out as solicitacao_pagador together with valor, which Json.NET writes as
        /// a JSON number.
        /// </summary>
        public GenericResult<FixpayRetornoViewModel> Cobrar(string token, string referencia, decimal valor) {
            var resultado = new GenericResult<FixpayRetornoViewModel>();
            resultado.Result = new FixpayRetornoViewModel();

            try {
                var parans = new {
                    valor = valor,
                    solicitacao_pagador = referencia
                };

                var json = JsonConvert.SerializeObject(parans);
                // ServicePointManager.SecurityProtocol is process-wide, so this forces TLS 1.2 for
                // every later connection in the process, not just this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var client = new RestClientBase(URL + "generate_pix");
                var request = new RestRequest(Method.POST);

                request.AddHeader("authorization", "Bearer " + token);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK) {
                    // A 200 can still carry an error body; a top-level "error" field takes the
                    // error path.
                    if (ContemErro(response.Content)) {
                        var s = JsonConvert.DeserializeObject<FixpayErroViewModel>(response.Content);
                        resultado.Message = s.error;
                    }
                    else if (string.IsNullOrEmpty(response.Content)) {
                        resultado.Message = response.StatusDescription + " - " + response.Content;
                    }
                    else {
                        resultado.Result = JsonConvert.DeserializeObject<FixpayRetornoViewModel>(response.Content);
                        resultado.Success = true;
                        resultado.Result.json = response.Content;
                    }
                }
                else {
                    resultado.Message = response.StatusDescription + " - " + response.Content;
                }

                // requestResult and responsetResult are read from the RestClientBase after Execute
                // has filled them.
                resultado.Request = client.requestResult;
                resultado.Response = client.responsetResult;
                resultado.StatusCode = response.StatusCode;
                // This runs on every path that gets here, so on an error reply Result.json still
                // holds the raw body.
                resultado.Result.json = response.Content;
            }
            catch (Exception ex) {
                resultado.Message = "Erro ao realizar PIX: " + InnerException.Exception(ex, false);
            }

            return resultado;
        }

        public GenericResult<FixpayQrCodeRetornoViewModel> GetQrCode(string token, string id) {
            var resultado = new GenericResult<FixpayQrCodeRetornoViewModel>();
            resultado.Result = new FixpayQrCodeRetornoViewModel();

            try {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // The id here is the txid from a Cobrar reply, appended as the last path segment.
                var client = new RestClientBase(URL + "consult_pix_qrcode/" + id);
                var request = new RestRequest(Method.GET);

                request.AddHeader("authorization", "Bearer " + token);
                request.AddHeader("Content-Type", "application/json");
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK) {
                    if (ContemErro(response.Content)) {
                        var s = JsonConvert.DeserializeObject<FixpayErroViewModel>(response.Content);
                        resultado.Message = s.error;
                    }
                    else {
                        resultado.Result = JsonConvert.DeserializeObject<FixpayQrCodeRetornoViewModel>(response.Content);
                        resultado.Success = true;
                    }
                }
                else {
                    resultado.Message = response.StatusDescription + " - " + response.Content;
                }

                resultado.Request = client.requestResult;
                resultado.Response = client.responsetResult;
                resultado.StatusCode = response.StatusCode;
                resultado.Result.json = response.Content;
            }
            catch (Exception ex) {
                resultado.Message = "Erro ao ler qrCode: " + InnerException.Exception(ex, false);
            }

            return resultado;
        }

        public GenericResult<FixpayRetornoViewModel> GetStatus(string token, string id) {
            var resultado = new GenericResult<FixpayRetornoViewModel>();
            resultado.Result = new FixpayRetornoViewModel();

            try {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var client = new RestClientBase(URL + "consult_pix/" + id);
                var request = new RestRequest(Method.GET);

                request.AddHeader("authorization", "Bearer " + token);
                request.AddHeader("Content-Type", "application/json");
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK) {
                    if (ContemErro(response.Content)) {
                        var s = JsonConvert.DeserializeObject<FixpayErroViewModel>(response.Content);
                        resultado.Message = s.error;
                    }
                    else {
                        resultado.Result = JsonConvert.DeserializeObject<FixpayRetornoViewModel>(response.Content);
                        resultado.Success = true;
                    }
                }
                else {
                    resultado.Message = response.StatusDescription + " - " + response.Content;
                }

                resultado.Request = client.requestResult;
                resultado.Response = client.responsetResult;
                // Unlike the charge and QR calls, the status call also copies the raw body into
                // resultado.Json.
                resultado.Json = response.Content;
                resultado.StatusCode = response.StatusCode;
                resultado.Result.json = response.Content;
            }
            catch (Exception ex) {
                resultado.Message = "Erro ao ler status do pagamento: " + InnerException.Exception(ex, false);
            }

            return resultado;
        }


        /// <summary>
        /// tipo 1 filters by settlement dates (the liquidacao parameters), and any other value
        /// filters by sale dates (the venda parameters). Both dates are written as eight digits,
        /// year first, in yyyyMMdd form. Result is not preallocated here, so it stays null unless
        /// the 200 path deserializes it.
        /// </summary>
        public GenericResult<FixpayConsultByDateViewModel> GetConsultaByDate(string token, byte tipo, DateTime dataInicio, DateTime dataFim) {
            var resultado = new GenericResult<FixpayConsultByDateViewModel>();

            try {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var nome = "data_inicial_venda=" + dataInicio.ToString("yyyyMMdd") + "&data_final_venda=" + dataFim.ToString("yyyyMMdd");
                if(tipo == 1) {
                    nome = "data_inicial_liquidacao=" + dataInicio.ToString("yyyyMMdd") + "&data_final_liquidacao=" + dataFim.ToString("yyyyMMdd");
                }
                var client = new RestClientBase(URL_API + "pix/consult_by_date?"+ nome);
                var request = new RestRequest(Method.GET);

                request.AddHeader("authorization", "Bearer " + token);
                request.AddHeader("Content-Type", "application/json");
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK) {
                    if (ContemErro(response.Content)) {
                        var s = JsonConvert.DeserializeObject<FixpayErroViewModel>(response.Content);
                        resultado.Message = s.error;
                    }
                    else {
                        resultado.Result = JsonConvert.DeserializeObject<FixpayConsultByDateViewModel>(response.Content);
                        resultado.Success = true;
                    }
                }
                else {
                    resultado.Message = response.StatusDescription + " - " + response.Content;
                }

                resultado.Request = client.requestResult;
                resultado.Response = client.responsetResult;
                resultado.Json = response.Content;
                resultado.StatusCode = response.StatusCode;
            }
            catch (Exception ex) {
                resultado.Message = "Erro na consulta: " + InnerException.Exception(ex, false);
            }

            return resultado;
        }

        /// <summary>
        /// Returns true only when content parses to a JSON object whose "error" property exists and
        /// is not JSON null. For example, {"error":"x"} gives true, {"error":null} gives false, and
        /// a top-level array gives false because the cast yields null. Non-JSON text makes
        /// JToken.Parse throw, and the caller's catch turns that into Message.
        /// </summary>
        private static bool ContemErro(string content) {
            if (string.IsNullOrEmpty(content)) return false;
            var o = JToken.Parse(content) as JObject;
            return o != null && o["error"] != null && o["error"].Type != JTokenType.Null;
        }
    }
}
