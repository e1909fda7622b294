/*
 * Posts a form asking for pagamento records in a date range for one codigoLoga and reads the JSON
 * reply into a ConciliadorBRViewModel. It wraps the reply in a GenericResult with the same
 * Success, status and exception handling as the other services here.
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
    public class ConciliadorBRService
    {

        //PAGAMENTOS
        public GenericResult<ConciliadorBRViewModel> GetPagamentos(string token, string codigoLoga, DateTime dataInicio, DateTime dataFim, int pagina, List<int> operadoras)
        {
            var ret = new GenericResult<ConciliadorBRViewModel>();

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // The filter is hand-built JSON text with periodo fixed to pagamento; every value
                // is quoted, so page 2 is sent as "nrPagina": "2", and the braces are added where
                // the filter is attached below.
                var filtro = "\"dataInicial\":\"" + dataInicio.ToString("yyyy-MM-dd") + "\",\"dataFinal\":\"" + dataFim.ToString("yyyy-MM-dd") + "\", " +
                             "\"periodo\": \"" + "pagamento" + "\", \"nrPagina\": \"" + pagina + "\", \"codigoLoja\": \"" + codigoLoga + "\"";

                var client = new RestClient("http://conciliadorbr.com.br:3000/br-ws/integrador/json/consultaRecebimento");
                var request = new RestRequest(Method.POST);

                // The token and the JSON filter travel as form fields, not in headers or as a raw
                // body.
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("versao", "1.1");
                request.AddParameter("token", token);
                request.AddParameter("loteVenda", "{" + filtro + "}");

                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    ret.Result = JsonConvert.DeserializeObject<ConciliadorBRViewModel>(response.Content);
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
    }
}
