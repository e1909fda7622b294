// Stand-in for Logaroo.Service, the Logaroo delivery partner's client (not served by any registry):
// only the calls the program makes (login, order status). Each call sends JSON and reports the
// answer through LogarooRetorno instead of throwing.
using Logaroo.Domain;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Logaroo.Service
{
    /// <summary>
    /// Login and OrderStatus both go through Enviar, which joins BaseUrl and the path and sends the
    /// body as JSON. A non-2xx answer is read from the WebException's response, so its status and
    /// body end up in Message. Login stores the token in Token, but OrderStatus sends only the
    /// token it is given.
    /// </summary>
    public class LogarooRetorno<T>
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public T Result { get; set; }
    }

    public class LogarooService
    {
        public string BaseUrl { get; set; }

        /// <summary>
        /// Token of the last successful Login on this instance.
        /// </summary>
        public string Token { get; private set; }

        public LogarooService(string baseUrl = "https://api.logaroo.com.br/v1/")
        {
            BaseUrl = baseUrl;
        }

        public LogarooRetorno<login> Login(string email, string senha)
        {
            var retorno = Enviar<login>("POST", "login", null, new { email = email, password = senha });
            if (retorno.Success)
            {
                if (retorno.Result?.data == null || string.IsNullOrEmpty(retorno.Result.data.token))
                {
                    retorno.Success = false;
                    retorno.Message = "Login sem token";
                }
                else
                {
                    Token = retorno.Result.data.token;
                }
            }
            return retorno;
        }

        public LogarooRetorno<object> OrderStatus(string token, string id, string status)
        {
            return Enviar<object>("PUT", "orders/" + Uri.EscapeDataString(id) + "/status", token, new { status = status });
        }

        private LogarooRetorno<T> Enviar<T>(string metodo, string caminho, string token, object corpo)
        {
            var retorno = new LogarooRetorno<T>();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(BaseUrl.TrimEnd('/') + "/" + caminho);
                request.Method = metodo;
                request.ContentType = "application/json";
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                }
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(corpo));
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
                    string conteudo = reader.ReadToEnd();
                    int codigo = (int)response.StatusCode;
                    if (codigo >= 200 && codigo < 300)
                    {
                        retorno.Result = string.IsNullOrEmpty(conteudo) ? default(T) : JsonConvert.DeserializeObject<T>(conteudo);
                        retorno.Success = true;
                    }
                    else
                    {
                        retorno.Message = codigo + " " + response.StatusDescription + " - " + conteudo;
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
