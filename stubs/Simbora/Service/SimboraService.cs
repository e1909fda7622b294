// Stand-in for Simbora.Service, the Simbora courier partner's client (not served by any registry):
// only the call the program makes. It posts the orders as JSON with the token as a bearer token
// and reports the answer through SimboraRetorno.
using Newtonsoft.Json;
using Simbora.Domain;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Simbora.Service
{
    public class SimboraRetorno
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Content { get; set; }
    }

    public class SimboraService
    {
        public string BaseUrl { get; set; }

        public SimboraService(string baseUrl = "https://webapi.simbora.app/")
        {
            BaseUrl = baseUrl;
        }

        /// <summary>
        /// Sends a batch of new orders. Success needs a 2xx answer; otherwise Message holds the
        /// status and the body, or the transport error.
        /// </summary>
        public SimboraRetorno OrderNew(string token, orders_new pedidos)
        {
            var retorno = new SimboraRetorno();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(BaseUrl.TrimEnd('/') + "/orders/new");
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(pedidos));
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    response = (HttpWebResponse)ex.Response;
                }

                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    retorno.Content = reader.ReadToEnd();
                    int status = (int)response.StatusCode;
                    retorno.Success = status >= 200 && status < 300;
                    if (!retorno.Success)
                    {
                        retorno.Message = (int)response.StatusCode + " " + response.StatusDescription + " - " + retorno.Content;
                    }
                }
            }
            catch (Exception ex)
            {
                retorno.Message = ex.Message;
            }

            return retorno;
        }
    }
}
