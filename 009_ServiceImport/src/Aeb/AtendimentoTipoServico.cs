/*
 * Copies service types (AtendimentoTipo) from the remote API into the local context for one
 * company, matching them by GUID. The records have no references to resolve, so Sincroniza only
 * copies name and type and saves each item. BuscaOuCriacaoPorGuid serves a local hit or fetches
 * that one GUID and runs it through Sincroniza.
 */
using Infra.Resource;
using Models;
using Models.Aeb;
using Models.dbo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace ServiceImport.Aeb
{
    public class AtendimentoTipoServico : BaseServico
    {
        public AtendimentoTipoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public AtendimentoTipoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public void Sincroniza(Empresa empresa, List<AtendimentoTipo> retornoObjetos)
        {
            try
            {
                // An empty list is replaced by the server's full set, and an unsuccessful request
                // throws with the server's message.
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult result = ObterDados("/api/SincronizaAtendimentoTipo/GetTodos?guid=");
                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<AtendimentoTipo>>(result.Message);
                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                foreach (AtendimentoTipo item in retornoObjetos)
                {
                    Guid itemGUID = Guid.Parse(item.GUID.ToString());
                    AtendimentoTipo objetoExiste = _context.AtendimentoTipo.Where(x => x.GUID == itemGUID).FirstOrDefault();
                    if (objetoExiste == null)
                        objetoExiste = new AtendimentoTipo();

                    // EmpresaID is always taken from the given company, not from the item.
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;
                    objetoExiste.Tipo = item.Tipo;

                    // Only entities built in this pass (ID still 0) get GUID and Inclusao and are
                    // added.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.GUID = item.GUID;
                        objetoExiste.Inclusao = DateTime.Now;
                        _context.AtendimentoTipo.Add(objetoExiste);
                    }

                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // The failure is rethrown with a "Tipo de Atendimento: " prefix; callers such as
                // AtendimentoServico add their own prefix in front.
                throw new Exception("Tipo de Atendimento: " + InnerException.Exception(ex));
            }
        }

        public AtendimentoTipo BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var existe = _context.AtendimentoTipo.FirstOrDefault(x => x.GUID == guid);
            if (existe != null)
                return existe;

            string result = ObterPorGuid("SincronizaAtendimentoTipo", empresa.GUID, guid);

            List<AtendimentoTipo> retorno = JsonConvert.DeserializeObject<List<AtendimentoTipo>>(result);


            // Returning null here keeps an empty reply away from Sincroniza, where an empty list
            // means a full sync.
            if (!retorno.Any())
                return null;
            Sincroniza(empresa, retorno.ToList());

            return _context.AtendimentoTipo.FirstOrDefault(x => x.GUID == guid);
        }

    }
}
