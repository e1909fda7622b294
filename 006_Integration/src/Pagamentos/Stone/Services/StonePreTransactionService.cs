using Integration.Pagamentos.Stone.Interfaces;
using Integration.Pagamentos.Stone.Models.Payloads;
using Integration.Pagamentos.Stone.Models.Responses;
using Newtonsoft.Json;
using RestSharp;
using System;

namespace Integration.Pagamentos.Stone.Services
{
    /// <summary>
    /// Creates, reads and deletes pending charges that a terminal later completes into a
    /// transaction.
    /// </summary>
    public class StonePreTransactionService : StoneBase, IStonePreTransaction
    {
        public StonePreTransactionService()
        {
            if (string.IsNullOrEmpty(token))
            {
                GetToken();
            }
        }

        /// <summary>
        /// Endpoint responsável por gerar um número inteiro de 5 a 6 dígitos, e esse número deve aparecer no visor do POS da Stone e no aplicativo Web ou Mobile da Siclos. Ele requer um Token do estabelecimento e retorna um Id da pre-transação e um token.
        /// </summary>
        /// <param name="pretransaction">Preenchimento Exemplo:
        ///  {
        ///		"information_title": "string",
        ///		"amount": "string",
        ///		"pre_transaction_id": "string",
        ///		"establishment_id": "string",
        ///		"payment": {
        ///		"type": 0,
        ///		"installment": 0,
        ///		"installment_type": 0
        ///		}
        ///	}
        /// </param>
        public StonePreTransactionResponse CreatePreTransaction(PreTransaction pretransaction)
        {
            // This client keeps the RestSharp default timeout, unlike the POS and transaction
            // calls that set Timeout to -1.
            var client = new RestClient("https://api.siclospag.com.br/connect/v1/pre-transaction/create");
            var request = new RestRequest(Method.POST);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", $"Bearer {token}");
            // amount is serialized as an integer, although the example in the summary shows it as
            // a string.
            var requestBody = JsonConvert.SerializeObject(pretransaction);
            request.AddParameter("application/json", requestBody, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            return JsonConvert.DeserializeObject<StonePreTransactionResponse>(response.Content);
        }

        /// <summary>
        /// Endpoint responsável por deletar uma pre-transação, através do id da pre-transação passado na query do endpoint ao POS da Stone e retorna Id da pre-transação e token em caso de sucesso.
        /// </summary>
        /// <param name="pretransactionId">Id da pre-transação</param>
        public StonePreTransactionResponse DeletePreTransaction(string pretransactionId)
        {
            // pretransactionId goes straight into the path unencoded; the same id is used by
            // SinglePreTransaction and SingleTransaction.
            var client = new RestClient("https://api.siclospag.com.br/connect/v1/pre-transaction/delete/" + pretransactionId );
            var request = new RestRequest(Method.DELETE);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", $"Bearer {token}");
            IRestResponse response = client.Execute(request);
            return JsonConvert.DeserializeObject<StonePreTransactionResponse>(response.Content);
        }

        /// <summary>
        /// Endpoint responsável por retornar informação sobre uma pre-transação. Para que essa requisição funcione é necessário possuir um Token do estabelecimento.
        /// </summary>
        /// <param name="pretransactionId">O id da pre-transação para ser consultado na rota. Mesmo parametro do delete.</param>
        public StonePreTransactionResponse SinglePreTransaction(string pretransactionId)
        {
            // Poll this to follow a pending charge's status; the completed sale itself is read
            // through StoneTransactionService.
            var client = new RestClient("https://api.siclospag.com.br/connect/v1/pre-transaction/single/" + pretransactionId);
            var request = new RestRequest(Method.GET);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", $"Bearer {token}");
            IRestResponse response = client.Execute(request);
            return JsonConvert.DeserializeObject<StonePreTransactionResponse>(response.Content);
        }
    }
}
