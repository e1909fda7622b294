/*
 * Synchronizes email template records from the remote sync API into the local context by GUID,
 * updating matches and inserting new ones. Sincroniza takes a supplied list or downloads all
 * templates when that list is empty. It copies name, content and type, assigns the given company
 * and saves each one; no establishment is involved. BuscaOuCriacaoPorGuid serves a local match or
 * imports just that template through Sincroniza.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using ViewModels;

namespace ServiceImport.Configuracao
{
    public class ModeloEmailServico : BaseServico
    {
        public ModeloEmailServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public ModeloEmailServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public void Sincroniza(Empresa empresa, List<ModeloEmail> retornoObjetos)
        {


            try
            {
                // An empty list requests every template; the reassignment is local, so the
                // caller's list is not altered.
                if (!retornoObjetos.Any())
                {
                    var result = ObterDados($"/api/SincronizaModeloEmail/GetTodos?guid=");

                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<ModeloEmail>>(result.Message);

                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                foreach (var retorno in retornoObjetos)
                {

                    var guid = Guid.Parse(retorno.GUID.ToString());

                    var objeto = _context.ModeloEmail.FirstOrDefault(x => x.GUID == guid);

                    if (objeto == null)
                        objeto = new ModeloEmail();

                    // Convert.ToDateTime reads the date text with the current culture.
                    objeto.Edicao = Convert.ToDateTime(retorno.EdicaoFormatado);
                    objeto.EmpresaID = empresa.ID;
                    objeto.Nome = retorno.Nome;
                    objeto.Conteudo = retorno.Conteudo;
                    objeto.Tipo = retorno.Tipo;

                    // Only a new entity, whose ID is still 0, gets Inclusao and GUID and is added
                    // to the set before saving.
                    if (objeto.ID == 0)
                    {
                        objeto.Inclusao = Convert.ToDateTime(retorno.InclusaoFormatado);
                        objeto.GUID = retorno.GUID;
                        _context.ModeloEmail.Add(objeto);
                    }

                    // Each template is committed separately, so templates saved before a failure
                    // remain stored.
                    _context.Save();

                }
            }
            catch (Exception ex)
            {
                throw new Exception("Modelo de Email: " + InnerException.Exception(ex, false));
            }
        }

        public ModeloEmail BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var retorno = _context.ModeloEmail.FirstOrDefault(x => x.GUID == guid);

            if (retorno != null)
            {
                return retorno;
            }

            var retornoObjetos = JsonConvert.DeserializeObject<List<ModeloEmail>>(ObterPorGuid("SincronizaModeloEmail", empresa.GUID, guid));

            if (!retornoObjetos.Any())
            {
                return null;
            }
            // The list is non-empty, so no full download occurs; the template is then fetched
            // again from the context.
            Sincroniza(empresa, retornoObjetos.ToList());


            return _context.ModeloEmail.FirstOrDefault(x => x.GUID == guid);

        }
    }
}
