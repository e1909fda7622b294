/*
 * Feeds RestClientBase.ReadEvent a serialized response and checks the text it builds from the URL,
 * parameters, headers, body, status and request method.
 */
using Integration;
using Newtonsoft.Json;
using RestSharp;
using Xunit;

namespace Enterprise.Tests.Integration
{
    public class RestClientBaseTests
    {
        [Fact]
        public void ReadEvent_descreve_pedido_e_resposta()
        {
            // StatusCode 404 is printed as NotFound, and Content as the body.
            const string resposta = @"{
                ""ResponseUri"": ""http://localhost/api/pix"",
                ""Request"": { ""Parameters"": [ { ""Name"": ""id"", ""Value"": ""42"", ""Type"": 1 } ], ""Body"": null },
                ""Headers"": [ { ""Name"": ""Content-Type"", ""Value"": ""application/json"" } ],
                ""Content"": ""{\""ok\"":true}"",
                ""StatusCode"": 404,
                ""StatusDescription"": ""Not Found""
            }";

            string texto = RestClientBase.ReadEvent(resposta);

            Assert.Contains("Request URLhttp://localhost/api/pix", texto);
            // Each parameter or header is written as "Key name Value value" followed by a space.
            Assert.Contains("Key id Value 42 ", texto);
            Assert.Contains("Key Content-Type Value application/json ", texto);
            Assert.Contains("Body : {\"ok\":true}", texto);
            Assert.Contains("Status Code  : NotFound", texto);
            Assert.Contains("Status Description  : Not Found", texto);
        }

        [Fact]
        public void ReadEvent_mostra_o_metodo_do_pedido()
        {
            // A RestResponse serialized with Json.NET carries the request's Method, which
            // ReadEvent prints by name.
            var resposta = JsonConvert.SerializeObject(new RestResponse { Request = new RestRequest("api/pix", Method.POST) });

            Assert.Contains("Method : POST", RestClientBase.ReadEvent(resposta));
        }
    }
}
