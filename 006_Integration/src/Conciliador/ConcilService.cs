/*
 * Calls a JSON REST API with HTTP GET for four lists: received items, adjustments, brands and
 * products, each returned in a GenericResult. Every request sends the caller's token in an apikey
 * header next to a fixed pfj header. The four methods differ only in the path, the query string
 * and the type the JSON body is read into. GetPagamentos and GetAjustes filter by one day and a
 * branch value, asking for a single page of up to 10000 rows from offset 0, so one call returns at
 * most that many rows. A 200 fills Result and sets Success, other statuses go to Message, and
 * exceptions are caught and reported in Message.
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
    public class ConcilService
    {
        /// <summary>
        /// Base address shared by all four requests; each method appends its own relative path and
        /// query.
        /// </summary>
        public const string URL_BASE = "https://api.concilcartoes.com.br/v2/";
        public const string MOCK = "mock/";

        //PAGAMENTOS

        public GenericResult<List<ConcilViewModel>> GetPagamentos(string token, string cnpj, DateTime data, int pagina, List<int> operadoras)
        {
            var ret = new GenericResult<List<ConcilViewModel>>();

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // The date becomes eight digits, year then month then day, and cnpj is
                // concatenated into the branch query value as given.
                var client = new RestClient(URL_BASE + "received?offset=0&limit=10000&searchDate=" + data.ToString("yyyyMMdd") + "&branch=" + cnpj);
                var request = new RestRequest(Method.GET);

                request.AddHeader("accept", "application/json");
                // Every method sends these same three headers; only the apikey value changes,
                // taken from the token argument.
                request.AddHeader("pfj", "CONCIL.1.1");
                request.AddHeader("apikey", token);

                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The body must be a JSON array; a single object or invalid JSON makes
                    // DeserializeObject throw, which lands in the catch.
                    ret.Result = JsonConvert.DeserializeObject<List<ConcilViewModel>>(response.Content);
                    ret.Success = true;
                }
                else
                    ret.Message = response.StatusDescription + " - " + response.Content;
            }
            catch (Exception ex)
            {
                // The exception text ends up in Message, so callers must check Success rather than
                // expect an exception.
                ret.Message = "Erro ao buscar pagamentos: " + InnerException.Exception(ex);
            }

            return ret;
        }


        //AJUSTES

        public GenericResult<List<ConcilViewModel>> GetAjustes(string token, string cnpj, DateTime data, int pagina, List<int> operadoras)
        {
            var ret = new GenericResult<List<ConcilViewModel>>();

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Same as GetPagamentos except for the adjustment path.
                var client = new RestClient(URL_BASE + "adjustment?offset=0&limit=10000&searchDate=" + data.ToString("yyyyMMdd") + "&branch=" + cnpj);
                var request = new RestRequest(Method.GET);

                request.AddHeader("accept", "application/json");
                request.AddHeader("pfj", "CONCIL.1.1");
                request.AddHeader("apikey", token);

                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    ret.Result = JsonConvert.DeserializeObject<List<ConcilViewModel>>(response.Content);
                    ret.Success = true;
                }
                else
                    ret.Message = response.StatusDescription + " - " + response.Content;
            }
            catch (Exception ex)
            {
                ret.Message = "Erro ao buscar pagamentos: " + InnerException.Exception(ex);
            }

            return ret;
        }

        //Bandeiras

        public GenericResult<List<ConcilBandeiraProduto>> GetBandeiras(string token)
        {
            var ret = new GenericResult<List<ConcilBandeiraProduto>>();

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Brands and products take no filter and are both read into the same
                // ConcilBandeiraProduto list type.
                var client = new RestClient(URL_BASE + "entity/brands");
                var request = new RestRequest(Method.GET);

                request.AddHeader("accept", "application/json");
                request.AddHeader("pfj", "CONCIL.1.1");
                request.AddHeader("apikey", token);

                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    ret.Result = JsonConvert.DeserializeObject<List<ConcilBandeiraProduto>>(response.Content);
                    ret.Success = true;
                }
                else
                    ret.Message = response.StatusDescription + " - " + response.Content;
            }
            catch (Exception ex)
            {
                ret.Message = "Erro ao buscar bandeiras: " + InnerException.Exception(ex);
            }

            return ret;
        }


        //Produtos

        public GenericResult<List<ConcilBandeiraProduto>> GetProdutos(string token)
        {
            var ret = new GenericResult<List<ConcilBandeiraProduto>>();

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Mirrors GetBandeiras with the products path and its own error prefix.
                var client = new RestClient(URL_BASE + "entity/products");
                var request = new RestRequest(Method.GET);

                request.AddHeader("accept", "application/json");
                request.AddHeader("pfj", "CONCIL.1.1");
                request.AddHeader("apikey", token);

                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    ret.Result = JsonConvert.DeserializeObject<List<ConcilBandeiraProduto>>(response.Content);
                    ret.Success = true;
                }
                else
                    ret.Message = response.StatusDescription + " - " + response.Content;
            }
            catch (Exception ex)
            {
                ret.Message = "Erro ao buscar produtos: " + InnerException.Exception(ex);
            }

            return ret;
        }
    }
}
