/*
 * Sends data to several remote HTTP endpoints and turns each reply into a result object instead of
 * throwing. Each public method builds a JSON body, posts it with RestSharp, checks for HTTP 200
 * and then reads the service's own success flag or payload, copying any failure text into Message.
 * MalaDiretaSimples and MalaDiretaDFe only shape an anonymous object and hand it to the private
 * MalaDireta, which does the posting. EnviarXML adds an encoded token built from the current time
 * and two GUIDs, GerarPdfFiscal fills a DFe view model with per-model settings, and GetFeriados
 * reads a public holiday list for a year.
 */
using Infra.Resource;
using Infra.Security;
using Library.Utils;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using ViewModels.Integration;

namespace Integration
{
    public class APIService
    {
        /// <summary>
        /// Envio de mensagens nas mais diversas formas 
        /// </summary>
        private GenericSimpleResult MalaDireta(object dados)
        {
            #region Master
            GenericSimpleResult result = new GenericSimpleResult();
            #endregion

            #region Envio
            try
            {
                // The object is serialized as it is, so the property names of the anonymous types
                // built by the callers become the JSON field names the endpoint receives.
                string json = JsonConvert.SerializeObject(dados);
                var client = new RestClient(string.Format("{0}MalaDireta/Salvar", "http://application.lanrovia.example/"));
                // A timeout of -1 means an unlimited wait, so the call blocks the calling thread
                // until the server answers or the connection fails.
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                // There are two levels of success: HTTP 200, and then the Success flag in the
                // returned GenericSimpleResult. A 200 reply with Success false passes the server's
                // Message on to the caller.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    GenericSimpleResult retorno = JsonConvert.DeserializeObject<GenericSimpleResult>(response.Content);
                    if (retorno.Success)
                    { result.Success = true; }
                    else
                    { result.Message = retorno.Message; }
                }
                else
                { result.Message = response.StatusDescription + " - " + response.Content; }
            }
            catch (Exception ex)
            {
                // This catch covers serialization, transport and deserialization errors, such as a
                // 200 reply whose body is not valid JSON. The text is built by
                // InnerException.Exception from the caught exception.
                result.Message = InnerException.Exception(ex, true);
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Builds the payload for a plain message with phone, text and image. The file name and
        /// extension default to empty strings, which are still sent in the body.
        /// </summary>
        public GenericSimpleResult MalaDiretaSimples(string telefone, string mensagem, string imagem,
            string nomeArquivo = "", string extensao = "")
        {
            #region Master
            GenericSimpleResult result = new GenericSimpleResult();
            #endregion

            #region Envio
            try
            {
                var type = new
                {
                    Telefone = telefone,
                    Mensagem = mensagem,
                    Imagem = imagem,
                    NomeArquivo = nomeArquivo,
                    Extensao = extensao
                };
                // The result returned here comes from MalaDireta. The local result is returned
                // only if building the anonymous object throws.
                return MalaDireta(type);
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex, true);
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Works like MalaDiretaSimples but adds the DFe flag and the document model, so the
        /// endpoint receives them as DFe and Modelo in the body.
        /// </summary>
        public GenericSimpleResult MalaDiretaDFe(string telefone, string mensagem, string imagem, string nomeArquivo, string extensao, bool dfe, string modelo)
        {
            #region Master
            GenericSimpleResult result = new GenericSimpleResult();
            #endregion

            #region Envio
            try
            {
                var type = new
                {
                    Telefone = telefone,
                    Mensagem = mensagem,
                    Imagem = imagem,
                    NomeArquivo = nomeArquivo,
                    Extensao = extensao,
                    DFe = dfe,
                    Modelo = modelo
                };
                // MalaDireta catches its own errors, so this catch is reached only for failures
                // before the call.
                return MalaDireta(type);
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex, true);
            }
            #endregion

            return result;
        }

        /// <summary>
        /// LOG
        /// </summary>
        public GenericSimpleResult LogSincronizadorIntegradoIPOS(object dados)
        {
            #region Master
            GenericSimpleResult result = new GenericSimpleResult();
            #endregion

            #region Envio
            try
            {
                // Follows the same flow as MalaDireta, but posts to the log endpoint. The dados
                // object is serialized unchanged, so its shape is set entirely by the caller.
                string json = JsonConvert.SerializeObject(dados);
                var client = new RestClient(string.Format("{0}Log/Salvar", "http://application.lanrovia.example/"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    GenericSimpleResult retorno = JsonConvert.DeserializeObject<GenericSimpleResult>(response.Content);
                    if (retorno.Success)
                    { result.Success = true; }
                    else
                    { result.Message = retorno.Message; }
                }
                else
                { result.Message = response.StatusDescription + " - " + response.Content; }
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex, true);
            }
            #endregion

            return result;
        }

        public GenericSimpleResult EnviarXML(string empresaGuid, string empresaNome, string estabelecimentoGuid, string estabelecimentoNome,
            string xml, string chave, byte situacao, DateTime emissao, decimal total, string destinatarioCNPJCPF, string destinatarioNome, 
            string satNumero, byte tipoEmissao, string xmlCancelamento, string chaveCancelamento, string emissaoCancelamento)
        {
            #region Master
            GenericSimpleResult result = new GenericSimpleResult();
            #endregion

            #region Envio
            try
            {
                // The timestamp uses the local clock with minute precision in the pattern
                // dd/MM/yyyy HH:mm. It is joined with the company and establishment GUIDs by "|"
                // and encoded into APIDadosST.
                string dataAgora = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                // Emissao is formatted here as dd/MM/yyyy HH:mm:ss text. EmissaoCancelamento is
                // passed through as whatever string the caller supplied.
                string json = JsonConvert.SerializeObject(new
                {
                    APIDadosST = Cryptography.Codificar(dataAgora + "|" + empresaGuid + "|" + estabelecimentoGuid),
                    EmpresaGuid = empresaGuid,
                    EmpresaNome = empresaNome,
                    EstabelecimentoGuid = estabelecimentoGuid,
                    EstabelecimentoNome = estabelecimentoNome,
                    XML = xml,
                    Chave = chave,
                    Situacao = situacao,
                    Emissao = emissao.ToString("dd/MM/yyyy HH:mm:ss"),
                    Total = total,
                    SATNumero = satNumero,
                    DestinatarioCNPJCPF = destinatarioCNPJCPF,
                    DestinatarioNome = destinatarioNome,
                    TipoEmissao = tipoEmissao,
                    XMLCancelamento = xmlCancelamento,
                    ChaveCancelamento = chaveCancelamento,
                    EmissaoCancelamento = emissaoCancelamento
                });
                string urlAdaptada = "http://localhost:27138/";
                // SecurityProtocol is a process-wide static, so setting it affects every later
                // connection made through ServicePointManager, not just this request.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                var client = new RestClient(string.Format("{0}DFe/SalvarXML", urlAdaptada));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                // A 200 reply is still checked against the body's Success flag, in the same way as
                // MalaDireta.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    GenericSimpleResult retorno = JsonConvert.DeserializeObject<GenericSimpleResult>(response.Content);
                    if (retorno.Success)
                    { result.Success = true; }
                    else
                    { result.Message = retorno.Message; }
                }
                else
                { result.Message = response.StatusDescription + " - " + response.Content; }
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex, true);
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Gerar o PDF
        /// </summary>
        public RetornoDFeViewModel GerarPdfFiscal(string urlBase, string xml, string modelo, string caminho = "", 
            string nomeArquivo = "", bool retornarBase64 = false)
        {
            #region Master
            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            #endregion

            #region Gerar
            try
            {
                // A null or empty caminho falls back to a fixed folder. An empty nomeArquivo
                // becomes a fresh GUID, so each generated PDF gets a distinct name.
                if (string.IsNullOrEmpty(caminho))
                { caminho = @"C:\LanroVia\PDF\"; }
                if (string.IsNullOrEmpty(nomeArquivo))
                { nomeArquivo = Guid.NewGuid().ToString(); }
                ServicoViewModels.DFe.DFeViewModel dFeViewModel = new ServicoViewModels.DFe.DFeViewModel();
                dFeViewModel.XML = xml;
                dFeViewModel.CaminhoPDF = caminho;
                dFeViewModel.NomePDF = nomeArquivo;
                dFeViewModel.RetornarFormatoBase64 = retornarBase64;
                string endpoint = "";
                // The model code chooses both the endpoint and the extra fields. "59" adds the SAT
                // settings, "55" sets TipoDANFE to 1, and "65" adds nothing. Any other code leaves
                // endpoint empty, so the post goes to urlBase + "DFe/".
                if (modelo == "59") //SAT
                {
                    endpoint = "GerarPdfSAT";
                    dFeViewModel.SATCodigoDeAtivacao = "12345678";
                    dFeViewModel.SATModelo = 2;
                    dFeViewModel.SATCaminhoDLL = @"C:\LanroVia\APIFiscal\ACBrLib\x86\mfe.dll";
                    dFeViewModel.SATSignAC = "SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT";
                    dFeViewModel.SATVersao = "0,07";
                }
                else if (modelo == "55") //NF-e
                {
                    endpoint = "GerarPdfNFe";
                    dFeViewModel.TipoDANFE = 1;
                }
                else if (modelo == "65") //NFC-e
                {
                    endpoint = "GerarPdfNFCe";
                }
                string json = JsonConvert.SerializeObject(dFeViewModel);
                var client = new RestClient(string.Format("{0}DFe/{1}", urlBase, endpoint));
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                // RequestFormat is set to Json, but the body still comes from the pre-serialized
                // string added next.
                request.RequestFormat = RestSharp.DataFormat.Json;
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // On a 200 reply, the service's RetornoDFeViewModel is returned directly, so
                    // its own fields decide the outcome. The local retorno is used only for HTTP
                    // errors or exceptions.
                    return JsonConvert.DeserializeObject<RetornoDFeViewModel>(response.Content);
                }
                else
                { retorno.Message = response.StatusDescription + " - " + response.Content; }
            }
            catch (Exception ex)
            {
                retorno.Message = InnerException.Exception(ex, true);
            }
            #endregion

            return retorno;
        }

        public GenericResult<List<FeriadoViewModel>> GetFeriados(int ano)
        {
            #region Master
            GenericResult<List<FeriadoViewModel>> retorno = new GenericResult<List<FeriadoViewModel>>();
            #endregion

            #region Consulta
            try
            {
                // The year is appended to the request path as plain digits. No headers or body are
                // sent with the GET.
                var client = new RestClient("https://brasilapi.com.br/api/feriados/v1/" + ano);
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Success depends only on HTTP 200. An empty body deserializes to null, yet
                    // Success is still set to true.
                    retorno.Result = JsonConvert.DeserializeObject<List<FeriadoViewModel>>(response.Content);
                    retorno.Success = true;
                }
                else
                {
                    retorno.Message = response.StatusDescription + " - " + response.Content;
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this message gets a fixed prefix and passes false as
                // the second argument to InnerException.Exception.
                retorno.Message = "Erro ao buscar feriados: " + InnerException.Exception(ex, false);
            }
            #endregion      
            
            return retorno;
        }
    }
}
