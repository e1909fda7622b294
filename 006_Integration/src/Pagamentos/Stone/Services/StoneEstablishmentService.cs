/*
 * Calls the payment API's establishment endpoints synchronously: paged listing, registration,
 * deactivation and single lookup. Each method first calls the inherited GetToken when token is
 * null or empty, then sends the token as a Bearer header, so one token is reused for later calls
 * on the same instance. The HTTP status is not checked: the JSON body is deserialized straight
 * into the response model whatever the outcome.
 */
using Integration.Pagamentos.Stone.Interfaces;
using Integration.Pagamentos.Stone.Models.Payloads;
using Integration.Pagamentos.Stone.Models.Responses;
using Newtonsoft.Json;
using RestSharp;
using System;

using Integration.Pagamentos.Stone.Models.List;

namespace Integration.Pagamentos.Stone.Services
{
	public class StoneEstablishmentService : StoneBase, IStoneEstablishment
	{
		/// <summary>
		/// pagina becomes the last path segment, so the default value fetches page 1.
		/// </summary>
		public StoneEstablishmentsListResponse GetEstablishments(int pagina = 1)
		{
			if (string.IsNullOrEmpty(token))
			{
				GetToken();
			}

			var client = new RestClient("https://api.siclospag.com.br/connect/v1/establishment/get-all/" + pagina);
			client.Timeout = -1;
			var request = new RestRequest(Method.GET);
			request.AddHeader("Authorization", "Bearer " + token);
			IRestResponse response = client.Execute(request);

			return JsonConvert.DeserializeObject<StoneEstablishmentsListResponse>(response.Content);
		}

		public StoneRegisterResponse RegisterEstablishment(RegisterEstablishment register)
		{
			if (string.IsNullOrEmpty(token))
			{
				GetToken();
			}

			var client = new RestClient("https://api.siclospag.com.br/connect/v1/establishment/create-existing-stone");
			client.Timeout = -1;
			var request = new RestRequest(Method.POST);
			request.AddHeader("Authorization", "Bearer " + token);
			request.AddHeader("Content-Type", "application/json");
			// The payload is serialized with Newtonsoft defaults and sent as the raw JSON request
			// body.
			string parameter = JsonConvert.SerializeObject(register);
			request.AddParameter("application/json", parameter, ParameterType.RequestBody);
			IRestResponse response = client.Execute(request);

			return JsonConvert.DeserializeObject<StoneRegisterResponse>(response.Content);
		}

		public StoneResponse UnRegisterEstablishment(string establishment)
		{
			if (string.IsNullOrEmpty(token))
			{
				GetToken();
			}

			var client = new RestClient("https://api.siclospag.com.br/connect/v1/establishment/deactivate-establishment/" + establishment);
			client.Timeout = -1;
			// Deactivation uses DELETE with the establishment identifier as the last path segment.
			// Its reply maps to the plain StoneResponse, not to a register response.
			var request = new RestRequest(Method.DELETE);
			request.AddHeader("Authorization", "Bearer " + token);
			IRestResponse response = client.Execute(request);

			return JsonConvert.DeserializeObject<StoneResponse>(response.Content);
		}

		/// <summary>
		/// The single lookup reuses the StoneRegisterResponse model that registration returns.
		/// </summary>
		public StoneRegisterResponse GetEstablishment(string establishment)
		{
			if (string.IsNullOrEmpty(token))
			{
				GetToken();
			}

			var client = new RestClient("https://api.siclospag.com.br/connect/v1/establishment/get-single/" + establishment);
			client.Timeout = -1;
			var request = new RestRequest(Method.GET);
			request.AddHeader("Authorization", "Bearer " + token);
			IRestResponse response = client.Execute(request);

			return JsonConvert.DeserializeObject<StoneRegisterResponse>(response.Content);
		}



	}
}
