/*
 * Requests a static Pix QR code from an external HTTP generator. The payment data is sent as JSON
 * in a POST body, and the reply is deserialized into PixEstaticoResult. Failures and exceptions
 * are reported through the returned result, never thrown.
 */
using Infra.Resource;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using ViewModels.Integration;

namespace Integration.CarteiraDigital
{
    public static class PixEstaticoService
    {
        public static GenericResult<PixEstaticoResult> GetPix(string chave, string nome, string referencia, decimal valor)
        {
            GenericResult<PixEstaticoResult> gr = new GenericResult<PixEstaticoResult>();

            try
            {
                // The "N" format follows the current culture, so 1234.5 becomes "R$ 1,234.50"
                // under en-US but "R$ 1.234,50" under pt-BR.
                var data = JsonConvert.SerializeObject(new
                {
                    key_type = "Chave",
                    key = chave,
                    name = nome,
                    city = "Brasil",
                    amount = $"R$ {valor.ToString("N")}",
                    reference = referencia
                });

                var client = new RestClient("https://www.gerarpix.com.br/emvqr-static");
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", data, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                // Only status 200 sets Success; any other status leaves it false with the status
                // text and body as the message.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    gr.Result = JsonConvert.DeserializeObject<PixEstaticoResult>(response.Content);
                    gr.Success = true;
                }
                else
                {
                    gr.Message = $"{response.StatusDescription} - {response.Content}";
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a JSON parse failure on a 200 reply, ends up in
                // Message.
                gr.Message = $"Erro ao buscar ao pix: {InnerException.Exception(ex, false)}";
            }

            return gr;
        }
    }

    /// <summary>
    /// Property names mirror the JSON fields of the generator's reply, so renaming one stops it
    /// from being filled.
    /// </summary>
    public class PixEstaticoResult
    {
        public string qrcode_base64 { get; set; }
        public string code { get; set; }
        public string key_type { get; set; }
        public string key { get; set; }
        public string amount { get; set; }
        public string name { get; set; }
        public string city { get; set; }
        public string reference { get; set; }
        public string formated_amount { get; set; }
    }
}
