/*
 * Holds the shared state for the import services (a data context, a server base address, a guid
 * appended to list queries and a bearer token) and two helpers that send authenticated GET
 * requests with RestSharp. ObterPorGuid builds a fixed /api/{endereco}/ObterPorGuid route from a
 * company guid and a record guid and returns the raw body. ObterDados appends an endpoint and the
 * stored guid to the base address and wraps the outcome in a GenericSimpleResult.
 */
using RestSharp;
using System;
using Models;
using Repository.dbo;
using System.Net;
using Infra.Resource;

namespace ServiceImport
{
    public class BaseServico
    {
        protected EntitiesContext _context;
        protected string _caminhoServidor;
        protected string _guid;
        protected string _token;

        public BaseServico(ref EntitiesContext context, EmpresaRepository empresaRepository, string caminhoServidor, string guid, string token)
        {
            _context = context;
            _caminhoServidor = caminhoServidor;
            _guid = guid;
            _token = token;
        }

        public BaseServico(EntitiesContext context, string caminhoServidor, string guid, string token)
        {
            _context = context;
            _caminhoServidor = caminhoServidor;
            _guid = guid;
            _token = token;
        }

        public string ObterPorGuid(string endereco, Guid EmpresaGuid, Guid guid)
        {
            // The route is {base}/api/{endereco}/ObterPorGuid, with both guids placed in the query
            // string in their default hyphenated text form.
            var client = new RestClient($"{_caminhoServidor}/api/{endereco}" + $"/ObterPorGuid?guidEmpresa={EmpresaGuid.ToString()}&guid={guid.ToString()}");
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", $"bearer {_token}");
            IRestResponse response = client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Content;
            }
            else
            {
                // A non-200 response does not throw; it still returns a string made of the status
                // description, " - " and the body.
                return response.StatusDescription + " - " + response.Content;
            }
        }

        public GenericSimpleResult ObterDados(string endereco)
        {
            var result = new GenericSimpleResult();
            // The parts are joined with no separator, so endereco must start with "/" and end in a
            // query key such as "?guid=", which makes _guid that key's value.
            var client = new RestClient(_caminhoServidor + endereco + _guid);
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", $"bearer {_token}");
            IRestResponse response = client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // On 200 OK the body goes into Message unparsed, and callers deserialize it.
                result.Message = response.Content;
                result.Success = true;
            }
            else
            {
                result.Message = response.StatusDescription + " - " + response.Content;
            }

            return result;
        }
    }
}
