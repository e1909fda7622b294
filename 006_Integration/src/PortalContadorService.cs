/*
 * Fetches an authentication token from a remote user service for a given GUID. The password sent
 * is the GUID joined with the current short date by "|" and encoded with Cryptography.Codificar,
 * so the value changes each day. The reply is a GenericResult<string> whose Result holds the
 * token. Failures from the HTTP status, the service's own Success flag or exceptions end up in
 * Message.
 */
using Infra.Resource;
using Infra.Security;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;

namespace Integration
{
    public class PortalContadorService
    {
        public GenericResult<string> GetToken(Guid guid)
        {
            #region Master
            GenericResult<string> genericResult = new GenericResult<string>();
            #endregion

            #region Gerar
            try
            {
                // ToShortDateString follows the current culture, so the encoded text depends on
                // the machine's date format as well as the date.
                var json = JsonConvert.SerializeObject(new { Senha = Cryptography.Codificar(guid.ToString() + "|" + DateTime.Now.ToShortDateString()) });
                var client = new RestClient("https://services.lanrovia.example:8093/User/authenticate");
                var request = new RestRequest(Method.POST);
                // Only the body parameter is added. Its name "application/json" supplies the
                // content type, and no separate header is set.
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    GenericResult<string> gEndpoint = JsonConvert.DeserializeObject<GenericResult<string>>(response.Content);
                    if (gEndpoint.Success)
                    {
                        genericResult.Result = gEndpoint.Result;
                        genericResult.Success = true;
                    }
                    else
                        genericResult.Message = gEndpoint.Message;
                }
                else
                    genericResult.Message = response.StatusDescription + " - " + response.Content;
            }
            catch (Exception ex)
            {
                genericResult.Message = "Erro ao buscar token: " + InnerException.Exception(ex, false);
            }
            #endregion

            return genericResult;
        }
    }
}
