/*
 * Posts a text message to a Discord webhook under a chosen display name and avatar image.
 * DiscordConstants holds the avatar icon addresses and one webhook address per channel as
 * compile-time constants. Callers pass one of each into Enviar. Enviar builds the webhook JSON and
 * sends it once. The result's Message is set only when an exception is caught during building or
 * sending.
 */
using Infra.Resource;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;

namespace Integration.Message
{
    /// <summary>
    /// Avatar icon addresses and per-channel webhook addresses, kept as constants for callers to
    /// pass to Enviar.
    /// </summary>
    public class DiscordConstants
    {
        public const string ICONE_OK = "https://cdn-icons-png.flaticon.com/512/169/169780.png";
        public const string ICONE_DESENVOLVIMENTO = "https://cdn-icons-png.flaticon.com/512/7141/7141724.png";
        public const string ICONE_QUALIDADE = "https://cdn-icons-png.flaticon.com/512/1039/1039328.png";
        public const string ICONE_PONTO_ELETRONICO = "https://cdn-icons-png.flaticon.com/512/390/390950.png";

        public const string URL_CANAL_MELHORIA = "https://discord.com/api/webhooks/WEBHOOK_ID_MELHORIA/WEBHOOK_TOKEN_MELHORIA";
        public const string URL_CANAL_SUPORTE = "https://discord.com/api/webhooks/WEBHOOK_ID_SUPORTE/WEBHOOK_TOKEN_SUPORTE";
        public const string URL_CANAL_COMERCIAL = "https://discord.com/api/webhooks/WEBHOOK_ID_COMERCIAL/WEBHOOK_TOKEN_COMERCIAL";
        public const string URL_CANAL_FISCAL = "https://discord.com/api/webhooks/WEBHOOK_ID_FISCAL/WEBHOOK_TOKEN_FISCAL";
        public const string URL_CANAL_DESENVOLVIMENTO = "https://discord.com/api/webhooks/WEBHOOK_ID_DESENVOLVIMENTO/WEBHOOK_TOKEN_DESENVOLVIMENTO";
    }

    public class DiscordService
    {
        public GenericSimpleResult Enviar(string url, string icone, string usuario, string conteudo)
        {
            var result = new GenericSimpleResult();

            try
            {
                // The anonymous object's property names become the JSON keys username, avatar_url
                // and content that the webhook reads.
                var requestBody = JsonConvert.SerializeObject(new { username = usuario, avatar_url = icone, content = conteudo });
                // Process-wide protocol setting, applied before the client and request are
                // created.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var client = new RestClient(url);
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", requestBody, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                var body = response.StatusCode;
            }
            catch (Exception e)
            {
                // A failure to build or send surfaces only here, as the converted exception text.
                result.Message = InnerException.Exception(e, false);
            }
            return result;
        }
    }
}
