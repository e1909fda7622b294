/*
 * Fetches a bearer token from the payment API and caches it in the public token property, which
 * the derived service classes send in their Authorization headers.
 */
using Integration.Pagamentos.Stone.Interfaces;
using Integration.Pagamentos.Stone.Models.Responses;
using Newtonsoft.Json;
using RestSharp;

namespace Integration.Pagamentos.Stone.Services
{
	public class StoneBase : IStoneBase
	{
		public string token { get; set; }


		public StoneTokenResponse GetToken()
		{
			var client = new RestClient("https://api.siclospag.com.br/connect/v1/token");
			client.Timeout = -1;
			var request = new RestRequest(Method.GET);
			request.AddHeader("Authorization", "Bearer YOUR_SICLOS_API_KEY");
			IRestResponse response = client.Execute(request);
			StoneTokenResponse output = JsonConvert.DeserializeObject<StoneTokenResponse>(response.Content);

			// Each call overwrites the cached token; later requests on the same instance reuse it.
			this.token = output.token;

			return output;
		}
	}
}
