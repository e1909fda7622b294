/*
 * Looks up three kinds of Brazilian location data over HTTP: the coordinates of a street address,
 * the details of a postal code (CEP), and the municipalities of a state. Each method builds a
 * RestSharp client for a fixed URL and runs a synchronous GET. On HTTP 200 it deserializes the
 * JSON body; otherwise it copies the status text, body or transport error into Message. Every
 * outcome is wrapped in a GenericResult, so callers check Success and Message instead of catching
 * exceptions. No state is shared between the methods.
 */
using Infra.Resource;
using Infra.Security;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using ViewModels.Movimentacao;

namespace Integration
{
    public static class GeolocationService
    {
        public static GenericResult<GoogleMapsViewModel> GetLatitudeLongitude(string logradouro, string numero, string bairro, string cidade)
        {
            // Joins the parts in the form "street, number - district, city". For example, "Rua A",
            // "10", "Centro", "X" gives "Rua A, 10 - Centro, X". The result is placed into the
            // query string exactly as built.
            string address = string.Format("{0}, {1} - {2}, {3}",
                logradouro,
                numero,
                bairro,
                cidade);

            GenericResult<GoogleMapsViewModel> output = new GenericResult<GoogleMapsViewModel>();
            try
            {
                // The key sent with the request is the current local time, to the second, in
                // dd/MM/yyyy HH:mm:ss form, passed through Cryptography.Criptografar.
                string requestkey = Cryptography.Criptografar(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));

                var client = new RestClient("http://services.geo-api.example/" + string.Format("api/Movimento/GetGeoCodingAddress?address={0}&requestkey={1}", address, requestkey));
                var request = new RestRequest(Method.GET);
               

                var response = client.Execute(request);

                // The geocoding reply is itself a GenericResult envelope. Result is filled and
                // Success set only when both the HTTP status is 200 and the envelope reports
                // Success; otherwise the remote Message is prefixed and returned.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    GenericResult<GoogleMapsViewModel> result = JsonConvert.DeserializeObject<GenericResult<GoogleMapsViewModel>>(response.Content);
                    if (result.Success)
                    {
                        output.Result = result.Result;
                        output.Success = true;
                    }
                    else
                    {
                        output.Message = "Erro ao buscar ao geolocalização: " + result.Message;
                    }
                }
                else if (!string.IsNullOrEmpty(response.Content))
                {
                    output.Message = response.StatusDescription + " - " + response.Content;
                }
                else
                {
                    // With no status 200 and no body, RestSharp's ErrorMessage is used; this
                    // covers failures where no HTTP response arrived.
                    output.Message = response.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as invalid JSON during deserialization, end up only in Message,
                // and Success is never set on this path.
                output.Message = "Erro ao buscar ao geolocalização: " + InnerException.Exception(ex);
            }

            return output;
        }

        /// <summary>
        /// The cep is appended to the path unchanged. The 200 body maps directly onto CepViewModel,
        /// with no envelope, unlike the geocoding call.
        /// </summary>
        public static GenericResult<CepViewModel> GetCep(string cep)
        {
            GenericResult<CepViewModel> output = new GenericResult<CepViewModel>();
            try
            {
                var client = new RestClient("https://brasilapi.com.br/api/cep/v2/" + cep);
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    output.Result = JsonConvert.DeserializeObject<CepViewModel>(response.Content);
                    output.Success = true;
                }
                else
                {
                    // Every non-200 outcome, including a transport failure with empty content,
                    // becomes "status description - body".
                    output.Message = response.StatusDescription + " - " + response.Content;
                }
            }
            catch (Exception ex)
            {
                output.Message = "Erro ao buscar cep: " + InnerException.Exception(ex);
            }

            return output;
        }

        public static GenericResult<List<MunicipioViewModel>> GetMunicipios(string uf)
        {
            GenericResult<List<MunicipioViewModel>> output = new GenericResult<List<MunicipioViewModel>>();
            try
            {
                // The uf is appended as the final path segment, followed by a providers query that
                // names three data sources.
                var client = new RestSharp.RestClient("https://brasilapi.com.br/api/ibge/municipios/v1/" + uf + "?providers=dados-abertos-br,gov,wikipedia");
                var request = new RestSharp.RestRequest(RestSharp.Method.GET);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // A 200 body is expected to be a plain JSON array of municipalities.
                    output.Result = JsonConvert.DeserializeObject<List<MunicipioViewModel>>(response.Content);
                    output.Success = true;
                }
                else
                {
                    output.Message = response.StatusDescription + " - " + response.Content;
                }
            }
            catch (Exception ex)
            {
                output.Message = "Erro ao buscar cep: " + InnerException.Exception(ex);
            }

            return output;
        }
    }
}
