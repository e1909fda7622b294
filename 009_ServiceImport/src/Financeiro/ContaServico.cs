/*
 * Queries the server for receipts to list at the point-of-sale cash register, outside the local
 * database sync; it needs only the server base path given to the constructor.
 */
using Infra.Resource;
using Infra.Security;
using Models;
using Models.dbo;
using Models.Financeiro;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;

namespace ServiceImport.Financeiro
{
    public class ContaServico
    {
        private string caminhoServidor;

        public ContaServico(string caminhoServidor)
        {
            this.caminhoServidor = caminhoServidor;
        }

        /// <summary>
        /// Lista recebimentos para caixa no PDV
        /// </summary>
        public List<Conta> RecebimentoConta(Byte tipo, String pessoaGuid, String empresaGuid, String estabelecimentoGuid, String ate)
        {
            try
            {
                // The query value joins five fields with '|': the three GUIDs encrypted by
                // Cryptography.Criptografar, then tipo as a decimal number, then ate as given.
                // With tipo 3 it reads "<p>|<e>|<s>|3|<ate>".
                String parametros = String.Format("{0}|{1}|{2}|{3}|{4}",
                    Cryptography.Criptografar(pessoaGuid),
                    Cryptography.Criptografar(empresaGuid),
                    Cryptography.Criptografar(estabelecimentoGuid),
                    tipo,
                    ate);

                var client = new RestClient(caminhoServidor + "/api/SincronizaCaixa/GetRecebimentoConta?parametros=" + parametros);
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json");
                IRestResponse response = client.Execute(request);

                // Only HTTP 200 is deserialized. Any other status throws with its description and
                // body, which the catch labels 'Recebimento de Conta'.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<List<Conta>>(response.Content);
                }
                else
                    throw new Exception(response.StatusDescription + " - " + response.Content);
            }
            catch (Exception ex)
            {
                throw new Exception($"Recebimento de Conta: {InnerException.Exception(ex)}");
            }
        }
    }
}
