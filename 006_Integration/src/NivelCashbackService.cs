/*
 * Sends a cashback bonus request for a customer's CPF and an amount to an external cashback
 * service, and reports the outcome as a GenericSimpleResult. The body fixes several fields, such
 * as an empty autorizacao, "Caixa" as the cashier and usarSaldo false, and sends the amount as
 * text. The reply's Sucesso flag decides success, and MsgErro is copied when it is false. HTTP
 * errors and exceptions are also returned in Message rather than thrown.
 */
using Infra.Resource;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using ViewModels.Movimentacao;

namespace Integration
{
    public class NivelCashbackService
    {
        public GenericSimpleResult Pagamento(string token, string cpf, decimal valor, string codigoPagamento)
        {
            #region Master
            GenericSimpleResult retorno = new GenericSimpleResult();
            #endregion

            #region Pagamento
            try
            {
                // The token is sent as idfranquia and codigoPagamento as idTransPDV. The amount
                // uses valor.ToString("N") in the current culture, so 1234.5 becomes "1,234.50"
                // under en-US or "1.234,50" under pt-BR.
                string json = JsonConvert.SerializeObject(new
                {
                    idfranquia = token,
                    cpf = cpf,
                    autorizacao = "",
                    valor = valor.ToString("N"),
                    caixaEmail = "Caixa",
                    usarSaldo = false,
                    noturco = true,
                    idTransPDV = codigoPagamento
                });

                var client = new RestClient("https://api.nivel.com.br/ws/Bonificar");
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The reply is read only on HTTP 200. A body without Sucesso set to true is
                    // treated as a failure, and its MsgErro is returned.
                    var obj = JsonConvert.DeserializeObject<NivelCashbackRetornoViewModel>(response.Content);
                    if (obj.Sucesso)
                        retorno.Success = true;
                    else
                        retorno.Message = obj.MsgErro;
                }
                else
                    retorno.Message = response.StatusDescription + " - " + response.Content;
            }
            catch (Exception ex)
            {
                // Only ex.Message is kept here, not the formatted text built by
                // InnerException.Exception.
                retorno.Message = ex.Message;
            }
            #endregion

            return retorno;
        }
    }
}
