/*
 * Converts a fiscal document XML into a Base64 PDF by posting it to a remote conversion service,
 * and wraps the outcome in a GenericResult<string>. The XML is wrapped in an ObjetoCFe, serialized
 * to JSON and sent to urlBase plus a method name chosen by the modelo code. The JSON reply is read
 * through DelphiRetorno.GetReturn. HTTP failures, non-200 codes in the payload and exceptions all
 * end up in Message with Success left false, so nothing is thrown to the caller.
 */
using Infra.Resource;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using ViewModels.Delphi;

namespace Integration
{
    public class APIDelphiService
    {
        public GenericResult<string> ConverterXMLEmPDFBase64(string urlBase, string xml, string modelo = "59")
        {
            #region Master
            GenericResult<string> gDelphi = new GenericResult<string>();
            #endregion

            #region Gerar
            try
            {
                ObjetoCFe cfe = new ObjetoCFe()
                {
                    Parametro = xml
                };
                string json = JsonConvert.SerializeObject(cfe);
                string metodo = "";
                // Only "59" and "65" pick a method. Any other modelo leaves metodo empty, so the
                // request goes to urlBase alone. For example, modelo "65" with a urlBase ending in
                // "/" posts to urlBase + "XMLToPDFBase64NFeNFCe".
                if (modelo == "59")
                    metodo = "XMLToPDFBase64CFe";
                else if (modelo == "65")
                    metodo = "XMLToPDFBase64NFeNFCe";
                var client = new RestClient(string.Format("{0}{1}", urlBase, metodo));
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    RetornoObject obj = JsonConvert.DeserializeObject<RetornoObject>(response.Content);
                    // HTTP 200 alone is not success: the body carries its own Codigo, and only 200
                    // there sets Success and Result. GetReturn is called again for each field that
                    // is read.
                    if (DelphiRetorno.GetReturn(obj).Codigo == 200)
                    {
                        gDelphi.Result = DelphiRetorno.GetReturn(obj).Texto;
                        gDelphi.Success = true;
                    }
                    else
                        gDelphi.Message = "Erro ao converter: " + DelphiRetorno.GetReturn(obj).Descricao;
                }
                else
                    gDelphi.Message = response.StatusDescription + " - " + response.Content;
            }
            catch (Exception ex)
            {
                gDelphi.Message = ex.Message;
            }
            #endregion

            return gDelphi;
        }
    }
}
