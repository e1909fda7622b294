/*
 * Posts an XML filter to two endpoints of one remote service, the pagamento path and the ajuste
 * path, and wraps each JSON reply in a GenericResult. Each method builds the filter by string
 * concatenation from codigoLoja, a date range, a page number and an optional list of rede ids. It
 * sends the access and secret keys as HTTP headers and reads the reply into a BoaVistaViewModel. A
 * 200 sets Result and Success, any other status copies the status text and body into Message, and
 * an exception is caught and reported in Message rather than thrown.
 */
using Infra.Resource;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using ViewModels.Integration;

namespace Integration.Conciliador
{
    public class BoaVistaService
    {
        //PAGAMENTOS
        public GenericResult<BoaVistaViewModel> GetPagamentos(string chaveAcesso, string chaveSecreta, string codigoLoja, DateTime dataInicio, DateTime dataFim, int pagina, List<int> operadoras)
        {
            var ret = new GenericResult<BoaVistaViewModel>();

            try
            {
                var xml = new StringBuilder();

                // Append, not AppendLine, keeps the XML declaration and the opening Filtro tag on
                // one line; values go in as they are, with dates cut to year-month-day and no time
                // part.
                xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
                xml.AppendLine("<Filtro>");
                // Only GetPagamentos sends a fixed tipoVenda of 1; the GetAjustes filter leaves it
                // out.
                xml.AppendLine("     <tipoVenda>1</tipoVenda>");
                xml.AppendLine("    <dataPagamentoInicio>" + dataInicio.ToString("yyyy-MM-dd") + "</dataPagamentoInicio>");
                xml.AppendLine("    <dataPagamentoFim>" + dataFim.ToString("yyyy-MM-dd") + "</dataPagamentoFim>");
                xml.AppendLine("    <codigoLoja>" + codigoLoja + "</codigoLoja>");
                xml.AppendLine("    <pagina>" + pagina + "</pagina>");

                // The rede block is written only when at least one id is given, one id element per
                // entry, so a list of 1 and 4 yields two id lines; a null list throws in Any and
                // ends in the catch.
                if (operadoras.Any())
                {
                    xml.AppendLine("<rede>");
                    foreach (var item in operadoras)
                    {
                        xml.AppendLine("    <id>" + item + "</id>");
                    }
                    xml.AppendLine("</rede>");
                }
                
                xml.AppendLine("</Filtro>");

                // Assigning SecurityProtocol is process-wide and replaces the previous flags, so
                // every later connection in the process is limited to TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var client = new RestClient("https://integracao.eextrato.com.br/conciliador/rest/retorno/v9/pagamento");
                var request = new RestRequest(Method.POST);

                request.AddHeader("Content-Type", "application/xml");
                request.AddHeader("chaveAcesso", chaveAcesso);
                request.AddHeader("chaveSecreta", chaveSecreta);
                // The whole XML string becomes the raw request body.
                request.AddParameter("application/xml", xml.ToString(), ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The filter is XML but the reply is read as JSON; malformed JSON throws here
                    // and is caught below.
                    ret.Result = JsonConvert.DeserializeObject<BoaVistaViewModel>(response.Content);
                    ret.Success = true;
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
        public GenericResult<BoaVistaViewModel> GetAjustes(string chaveAcesso, string chaveSecreta, string codigoLoja, DateTime dataInicio, DateTime dataFim, int pagina, List<int> operadoras)
        {
            var ret = new GenericResult<BoaVistaViewModel>();

            try
            {
                var xml = new StringBuilder();

                xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
                xml.AppendLine("<Filtro>");
                // Same filter as GetPagamentos minus tipoVenda, posted to the ajuste path with
                // identical headers and result handling.
                xml.AppendLine("    <dataPagamentoInicio>" + dataInicio.ToString("yyyy-MM-dd") + "</dataPagamentoInicio>");
                xml.AppendLine("    <dataPagamentoFim>" + dataFim.ToString("yyyy-MM-dd") + "</dataPagamentoFim>");
                xml.AppendLine("    <codigoLoja>" + codigoLoja + "</codigoLoja>");
                xml.AppendLine("    <pagina>" + pagina + "</pagina>");

                if (operadoras.Any())
                {
                    xml.AppendLine("<rede>");
                    foreach (var item in operadoras)
                    {
                        xml.AppendLine("    <id>" + item + "</id>");
                    }
                    xml.AppendLine("</rede>");
                }

                xml.AppendLine("</Filtro>");

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var client = new RestClient("https://integracao.eextrato.com.br/conciliador/rest/retorno/v9/ajuste");
                var request = new RestRequest(Method.POST);

                request.AddHeader("Content-Type", "application/xml");
                request.AddHeader("chaveAcesso", chaveAcesso);
                request.AddHeader("chaveSecreta", chaveSecreta);
                request.AddParameter("application/xml", xml.ToString(), ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    ret.Result = JsonConvert.DeserializeObject<BoaVistaViewModel>(response.Content);
                    ret.Success = true;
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
