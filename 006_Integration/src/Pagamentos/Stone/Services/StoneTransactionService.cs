/*
 * Looks up the sale recorded for a given pre-transaction on the payments API, using the bearer
 * token inherited from the base class. The constructor requests a token only when none is held
 * yet. The token must therefore be present before SingleTransaction is called.
 */
using Integration.Pagamentos.Stone.Interfaces;
using Integration.Pagamentos.Stone.Models.Responses;
using Newtonsoft.Json;
using RestSharp;

namespace Integration.Pagamentos.Stone.Services
{
    public class StoneTransactionService : StoneBase, IStoneTransaction
    {
        public StoneTransactionService()
        {
            if (string.IsNullOrEmpty(token))
            {
                GetToken();
            }
        }

        /// <summary>
        /// Endpoint responsável por retornar informações sobre uma venda realizada
        /// </summary>
        /// <param name="pretransactionId">Id de uma pre-transação existente</param>
        public StoneTransactionResponse SingleTransaction(string pretransactionId)
        {
            // The id is appended to the path as given, and the reply body is deserialized whatever
            // the HTTP status, so an error reply reaches the caller through its success, error and
            // msg fields.
            var client = new RestClient("https://api.siclospag.com.br/connect/v1/transactions/single/pre-transaction/" + pretransactionId);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", $"Bearer {token}");
            IRestResponse response = client.Execute(request);
            return JsonConvert.DeserializeObject<StoneTransactionResponse>(response.Content);
        }
    }
}
