/*
 * Stores download entries (a code, a link and a numeric type) and lists them for combo boxes.
 * Salvar runs inside a database transaction. It checks the user's permission, then either inserts
 * through Novo or copies the editable fields onto the stored record, and commits. It then posts a
 * JSON message with the code, application name and link to an HTTP webhook. Any failure is
 * rethrown as a new Exception built from InnerException.Exception.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Infra.Resource;
using Models;
using Repository.Seguranca;
using RestSharp;
using ViewModels.Componente;
using Method = RestSharp.Method;

namespace Repository.Configuracao
{
    public class DownloadRepository : GenericRepository<Models.Configuracao.Download>
    {
        public DownloadRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Filters by Tipo and maps each row to id plus Codigo as nome, sorted descending by that
        /// text. Because the sort is by string, codes "9" and "10" come out as "9" then "10". The
        /// query runs only when enumerated.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID>  ObterPorTipoComboBox(byte tipo)
        {
            return context.Download.Where(w=>w.Tipo == tipo).Select(s => new ComboBoxGrandeID() {id = s.ID, nome = s.Codigo}).OrderByDescending(o => o.nome);
        }

        public void Salvar(Models.Configuracao.Download download, Models.Seguranca.Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    // An ID of zero means a new record. Any other ID updates the tracked entity
                    // returned by ObterPorId, so only Codigo, Link and Tipo change, and
                    // SaveChanges receives the user.
                    if (download.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Gerencia/Download/Visualizar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        Novo(download, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Gerencia/Download/Visualizar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        var downloadResult = ObterPorId(download.ID);
                        downloadResult.Codigo = download.Codigo;
                        downloadResult.Link = download.Link;
                        downloadResult.Tipo = download.Tipo;
                        context.SaveChanges(usuario);
                    }
            
                    // The webhook post below runs only after the commit succeeds, so it never
                    // announces a record that was rolled back.
                    transaction.Commit();

                    // Tipo 1, 2 and 6 map to fixed application names; any other value, 3 for
                    // example, falls through to the last name.
                    var aplicativo = download.Tipo == 1 ? "iPOS Desktop" :
                        download.Tipo == 2 ? "iPOS Mobile" :
                        download.Tipo == 6 ? "Sincronizador" : "Integrador iPOS";

                    string objeto = Newtonsoft.Json.JsonConvert.SerializeObject(new
                    {
                        content = "Versão",
                        description = $"Nova versão {download.Codigo} do aplicativo {aplicativo} no ar, segue o link para baixar: {download.Link}"
                    });

                    var client = new RestClient("https://discord.com/api/webhooks/WEBHOOK_ID/WEBHOOK_TOKEN");
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("Content-Type", "application/json");

                    request.AddParameter("application/json", objeto, ParameterType.RequestBody);
                    client.Execute(request);
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }
    }
}
