/*
 * Fetches sales and lancamento entries by POSTing a JSON filter as a form field, with a version
 * and the caller's token, and reads the reply into a StatixViewModel. A 200 alone does not count
 * as success. Success is set only when the reply's codigoRetorno equals MSG_001, and Result is
 * kept in either case.
 */
using Infra.Resource;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using ViewModels.Integration;

namespace Integration.Conciliador
{
    public class StatixService
    {
        //PAGAMENTOS
        public GenericResult<StatixViewModel> GetPagamentos(string token, string codigoLoja, DateTime dataInicio, DateTime dataFim, int pagina, List<int> operadoras)
        {
            var ret = new GenericResult<StatixViewModel>();

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // codigoLoja and pagina are inserted without quotes, so they become JSON numbers
                // and codigoLoja must hold digits for the filter to be valid JSON; page 3 yields
                // "nrPagina": 3.
                var filtro = "\"dataPagamentoInicial\":\"" + dataInicio.ToString("yyyy-MM-dd") + "\",\"dataPagamentoFinal\":\"" + dataFim.ToString("yyyy-MM-dd") + "\", " +
                             "\"codigoLoja\": " + codigoLoja + ", " +
                             "\"nrPagina\": " + pagina;

                var client = new RestClient("https://conciliador.statix.com.br/br-ws/integrador/json/consultaVendaAdm");
                var request = new RestRequest(Method.POST);

                // No Content-Type is set; RestSharp sends these POST parameters as a
                // form-urlencoded body.
                request.AddHeader("accept", "application/json");
                request.AddParameter("versao", "1.1");
                request.AddParameter("token", token);
                // The braces turn the filter into a complete JSON object, sent in the
                // consultaVenda form field.
                request.AddParameter("consultaVenda", "{" + filtro + "}");
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    ret.Result = JsonConvert.DeserializeObject<StatixViewModel>(response.Content);
                    // A 200 with another code leaves Result filled, Success not set and no
                    // Message; an empty body deserializes to null, so reading codigoRetorno throws
                    // and lands in the catch.
                    if (ret.Result.codigoRetorno == "MSG_001")
                    {
                        ret.Success = true;
                    }
                }
                else
                    ret.Message = response.StatusDescription + " - " + response.Content;
            }
            catch (Exception ex)
            {
                ret.Message = "Erro ao buscar feriados: " + InnerException.Exception(ex);
            }

            return ret;
        }

        //AJUSTES
        public GenericResult<StatixViewModel> GetAjustes(string token, string codigoLoja, DateTime dataInicio, DateTime dataFim, int pagina, List<int> operadoras)
        {
            var ret = new GenericResult<StatixViewModel>();

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // GetAjustes uses dataInicial and dataFinal instead of the payment date keys, and
                // posts to consultaLancamento under a form field of the same name.
                var filtro = "\"dataInicial\":\"" + dataInicio.ToString("yyyy-MM-dd") + "\",\"dataFinal\":\"" + dataFim.ToString("yyyy-MM-dd") + "\", " +
                             "\"codigoLoja\": " + codigoLoja + ", " +
                             "\"nrPagina\": " + pagina;

                var client = new RestClient("https://conciliador.statix.com.br/br-ws/integrador/json/consultaLancamento");
                var request = new RestRequest(Method.POST);

                request.AddHeader("accept", "application/json");
                request.AddParameter("versao", "1.1");
                request.AddParameter("token", token);
                request.AddParameter("consultaLancamento", "{" + filtro + "}");
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    ret.Result = JsonConvert.DeserializeObject<StatixViewModel>(response.Content);
                    // Same return-code check as GetPagamentos.
                    if (ret.Result.codigoRetorno == "MSG_001")
                    {
                        ret.Success = true;
                    }
                }
                else
                    ret.Message = response.StatusDescription + " - " + response.Content;
            }
            catch (Exception ex)
            {
                ret.Message = "Erro ao buscar feriados: " + InnerException.Exception(ex);
            }

            return ret;
        }
    }
}
