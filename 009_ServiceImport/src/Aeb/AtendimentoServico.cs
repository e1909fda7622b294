/*
 * Copies service records (AtendimentoAeb) from the remote API into the local context for one
 * company, matching them by GUID. Each record must reference an establishment, a service type and
 * a service area. Sincroniza resolves each of these by GUID through EmpresaServico,
 * AtendimentoTipoServico and AmbienteServico, and these can fetch and save missing rows on their
 * own. BuscaOuCriacaoPorGuid serves a local hit directly and otherwise syncs only the server's
 * reply for that GUID.
 */
using Infra.Resource;
using Models;
using Models.Aeb;
using Models.dbo;
using Newtonsoft.Json;
using ServiceImport.Configuracao;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Aeb
{
    public class AtendimentoServico : BaseServico
    {
        public AtendimentoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public AtendimentoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        /// <summary>
        /// Given an empty list, the method first loads the server's full set; an unsuccessful
        /// request throws with the server's message.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<AtendimentoAeb> retornoObjetos)
        {
            try
            {
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult result = ObterDados("/api/SincronizaAtendimento/GetTodos?guid=");
                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<AtendimentoAeb>>(result.Message);
                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                foreach (AtendimentoAeb item in retornoObjetos)
                {
                    // An existing row found by GUID is updated in place; otherwise a blank
                    // AtendimentoAeb is filled in.
                    Guid itemGUID = Guid.Parse(item.GUID.ToString());
                    AtendimentoAeb objetoExiste = _context.AtendimentoAeb.Where(x => x.GUID == itemGUID).FirstOrDefault();
                    if (objetoExiste == null)
                        objetoExiste = new AtendimentoAeb();

                    objetoExiste.Ativo = item.Ativo;
                    objetoExiste.Codigo = item.Codigo;
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Codigo = item.Codigo;

                    // The three references are checked in order (establishment, type, area), and
                    // the first one missing throws and stops the loop.
                    if (!String.IsNullOrEmpty(item.EstabelecimentoGuid))
                    {
                        var guidEs = Guid.Parse(item.EstabelecimentoGuid);

                        EmpresaServico empresaServico = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                        Estabelecimento estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, guidEs);

                        if (estabelecimento != null)
                        {
                            objetoExiste.EstabelecimentoID = estabelecimento.ID;
                        }
                    }
                    else
                    {
                        throw new Exception("Atendimento : Estabelecimento não encontrado -> " + item.EstabelecimentoGuid);
                    }

                    if (!String.IsNullOrEmpty(item.AtendimentoTipoGuid))
                    {
                        var guidAt = Guid.Parse(item.AtendimentoTipoGuid);

                        AtendimentoTipoServico atendimentoTipoServico = new AtendimentoTipoServico(_context, _caminhoServidor, _guid, _token);
                        // The type service shares this context, so a type it fetches and saves is
                        // visible to the lookups that follow; a null result leaves
                        // AtendimentoTipoID unchanged.
                        AtendimentoTipo atendimentoTipo = atendimentoTipoServico.BuscaOuCriacaoPorGuid(empresa, guidAt);

                        if (atendimentoTipo != null)
                        {
                            objetoExiste.AtendimentoTipoID = atendimentoTipo.ID;
                        }
                    }
                    else
                    {
                        throw new Exception("Atendimento : Sincronize o tipo de atendimento primeiro");
                    }

                    if (!String.IsNullOrEmpty(item.AmbienteGuid))
                    {
                        var guidAm = Guid.Parse(item.AmbienteGuid);

                        AmbienteServico ambienteServico = new AmbienteServico(_context, _caminhoServidor, _guid, _token);
                        // Resolving the area can trigger its own chain: AmbienteServico may fetch
                        // the area and then its establishment and printer, all in this same
                        // context.
                        Ambiente ambiente = ambienteServico.BuscaOuCriacaoPorGuid(empresa, guidAm);

                        if (ambiente != null)
                        {
                            objetoExiste.AmbienteID = ambiente.ID;
                        }
                    }
                    else
                    {
                        throw new Exception("Atendimento : Sincronize o ambiente primeiro");
                    }

                    // ID 0 marks an entity built in this pass, so only new records get GUID and
                    // Inclusao and are added.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.GUID = item.GUID;
                        objetoExiste.Inclusao = DateTime.Now;
                        _context.AtendimentoAeb.Add(objetoExiste);
                    }

                    // Save is called once per item, so a later failure does not stop earlier items
                    // from reaching Save.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // The prefix stacks with those of nested services, for example "Atendimento:
                // Ambiente: ..." when the area sync fails.
                throw new Exception("Atendimento: " + InnerException.Exception(ex));
            }
        }

        public AtendimentoAeb BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var existe = _context.AtendimentoAeb.FirstOrDefault(x => x.GUID == guid);
            if (existe != null)
                return existe;

            string result = ObterPorGuid("SincronizaAtendimento", empresa.GUID, guid);

            List<AtendimentoAeb> retorno = JsonConvert.DeserializeObject<List<AtendimentoAeb>>(result);


            // An empty reply returns null here, because passing an empty list to Sincroniza would
            // make it load every service record.
            if (!retorno.Any())
                return null;
            Sincroniza(empresa, retorno.ToList());

            // This is null when the reply did not include the requested GUID.
            return _context.AtendimentoAeb.FirstOrDefault(x => x.GUID == guid);
        }

    }
}
