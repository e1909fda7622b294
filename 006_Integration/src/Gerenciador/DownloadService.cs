/*
 * Fetches published versions of a given tipo from a download service and decides whether a fetched
 * version is newer than a running one. Versoes and UltimaVersao each do a plain GET, deserialize a
 * 200 reply into Download objects, and rethrow any exception wrapped with a "Download :" prefix.
 * TemVersaoNova then compares a Download's Codigo against a dotted version string.
 */
using Infra.Resource;
using Models.Configuracao;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using ViewModels.Integration;
using System.Net;


namespace Integration.Gerenciador
{
    public class DownloadService
    {
        #region .: Download Autenticação :.

        /// <summary>
        /// A non-200 reply returns an empty list rather than null; only exceptions propagate to the
        /// caller.
        /// </summary>
        public List<Download> Versoes( byte tipo) {
            try {
                var client = new RestClient("http://services.downloads.example/api/Download/GetVersoes?tipo=" + tipo.ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json");
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK) {
                    return JsonConvert.DeserializeObject<List<Download>>(response.Content);
                }
                return new List<Download>();
            }
            catch (Exception ex) {
                throw new Exception("Download :" + InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// A non-200 reply returns a freshly constructed Download instead of throwing.
        /// </summary>
        public Download UltimaVersao(byte tipo) {
            try {
                var client = new RestClient("http://services.downloads.example/api/Download/GetUltimaVersao?tipo=" + tipo.ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json");
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK) {
                    return JsonConvert.DeserializeObject<Download>(response.Content);
                }
                return new Download();
            }
            catch (Exception ex) {
                throw new Exception("Download :" + InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Codigo is split on '-' and versaoAtual on '.'; each needs at least three integer parts,
        /// and an optional fourth part is a revision that defaults to 0. The parts are compared
        /// crosswise: Codigo's third part against versaoAtual's first, second against second, and
        /// first against third. For example, Codigo "5-2-1" against versaoAtual "1.2.4" gives 1=1,
        /// 2=2, then 5&gt;4, so the result is true. Too few parts or non-numeric text throws, and
        /// nothing here catches it.
        /// </summary>
        public bool TemVersaoNova(Download download, string versaoAtual) {
            var versaoNova = download.Codigo.Split('-');
            var versaoNovaMaior = Convert.ToInt32(versaoNova[2]);
            var versaoNovaIntermediaria = Convert.ToInt32(versaoNova[1]);
            var versaoNovaMenor = Convert.ToInt32(versaoNova[0]);
            var versaoNovaRevisao = 0;
            // Split never yields null elements, so only the Length test decides whether a revision
            // is read.
            if (versaoNova.Length > 3 && versaoNova[3] != null) {
                versaoNovaRevisao = Convert.ToInt32(versaoNova[3]);
            }

            var versaoAtualValores = versaoAtual.Split('.');
            var versaoAtualMaior = Convert.ToInt32(versaoAtualValores[0]);
            var versaoAtualIntermediaria = Convert.ToInt32(versaoAtualValores[1]);
            var versaoAtualMenor = Convert.ToInt32(versaoAtualValores[2]);
            var versaoAtualRevisao = 0;
            if (versaoAtualValores.Length > 3 && versaoAtualValores[3] != null) {
                versaoAtualRevisao = Convert.ToInt32(versaoAtualValores[3]);
            }

            // Each part is compared only when all higher parts are equal.
            if (versaoNovaMaior > versaoAtualMaior) {
                return true;
            }
            else if (versaoNovaMaior == versaoAtualMaior && versaoNovaIntermediaria > versaoAtualIntermediaria) {
                return true;
            }
            else if (versaoNovaMaior == versaoAtualMaior && versaoNovaIntermediaria == versaoAtualIntermediaria && versaoNovaMenor > versaoAtualMenor) {
                return true;
            }
            else if (versaoNovaMaior == versaoAtualMaior && versaoNovaIntermediaria == versaoAtualIntermediaria && versaoNovaMenor == versaoAtualMenor && versaoNovaRevisao > versaoAtualRevisao) {
                return true;
            }

            // Equal or older versions fall through to false, including when only the revision is
            // equal.
            return false;
        }

        #endregion
    }

}
