/*
 * Copies teams (Equipe) and their members (EquipePessoa) from the remote API into the local
 * context for one company. Sincroniza matches each team by GUID and stamps it as created or
 * edited. It then makes the stored members match the incoming list: stored members not in the list
 * are removed, and the rest are updated or added. Each member's person is resolved through
 * ParticipanteServico. BuscaOuCriacaoPorGuid serves a local hit or syncs the server's reply for
 * one GUID.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Configuracao
{
    public class EquipeServico : BaseServico
    {
        public EquipeServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public EquipeServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public void Sincroniza(Empresa empresa, List<Equipe> retornoObjetos)
        {
            try
            {
                // An empty list is replaced by the server's full set, and an unsuccessful request
                // throws with the server's message.
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult result = ObterDados("/api/SincronizaEquipe/GetTodos?guid=");
                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Equipe>>(result.Message);
                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                foreach (Equipe item in retornoObjetos)
                {
                    // The flag marks a team built in this pass; new teams get Inclusao and
                    // existing ones get Edicao.
                    bool incluir = false;
                    Equipe objetoExiste = _context.Equipe.Where(x => x.GUID == item.GUID).FirstOrDefault();
                    if (objetoExiste == null)
                    {
                        objetoExiste = new Equipe();

                        incluir = true;
                        objetoExiste.Inclusao = DateTime.Now;
                    }
                    else
                    {
                        objetoExiste.Edicao = DateTime.Now;
                    }

                    objetoExiste.GUID = item.GUID;
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;

                    // Walks backwards so removals do not shift the indexes still to be visited;
                    // members are matched by GUID here as they are below.
                    for (int i = objetoExiste.EquipePessoa.Count - 1; i >= 0; i--)
                    {
                        // A stored member stays only if some incoming member has its GUID. For
                        // example, stored A, B, C with incoming A, C removes B through the
                        // context's EquipePessoa set.
                        if (item.EquipePessoa.All(x => x.GUID != objetoExiste.EquipePessoa.ElementAt(i).GUID))
                        {
                            _context.EquipePessoa.Remove(objetoExiste.EquipePessoa.ElementAt(i));
                        }
                    }

                    foreach (EquipePessoa equipePessoa in item.EquipePessoa)
                    {
                        // Each incoming member is matched against the team's current members by
                        // GUID and updated, or built new.
                        var equipePessoaExiste = objetoExiste.EquipePessoa.FirstOrDefault(x => x.GUID == equipePessoa.GUID);
                        if (equipePessoaExiste == null)
                        {
                            equipePessoaExiste = new EquipePessoa();
                            // Only new members get timestamps; existing members keep theirs.
                            equipePessoaExiste.Edicao = DateTime.Now;
                            equipePessoaExiste.Inclusao = DateTime.Now;
                        }

                        equipePessoaExiste.GUID = equipePessoa.GUID;
                        equipePessoaExiste.Principal = equipePessoa.Principal;

                        // PessoaGuid is optional here. When present, the person is resolved and
                        // fetched if missing, and a null result leaves PessoaID as it was.
                        if (!String.IsNullOrEmpty(equipePessoa.PessoaGuid))
                        {
                            var guidPessoa = Guid.Parse(equipePessoa.PessoaGuid);

                            Cadastro.ParticipanteServico participanteServico = new Cadastro.ParticipanteServico(_context, _caminhoServidor, _guid, _token);
                            Pessoa pessoa = participanteServico.BuscaOuCriacaoPorGuid(empresa, guidPessoa);
                            if (pessoa != null)
                            {
                                equipePessoaExiste.PessoaID = pessoa.ID;
                            }
                        }

                        // A new member (ID 0) is attached only through the team's collection, with
                        // no direct Add on the context.
                        if (equipePessoaExiste.ID == 0)
                        {
                            objetoExiste.EquipePessoa.Add(equipePessoaExiste);
                        }


                    }

                    // A new team is added after its members are attached, so Save receives the
                    // team and its members in the same call.
                    if (incluir)
                    {
                        _context.Equipe.Add(objetoExiste);
                    }

                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Failures, including nested person lookups, are rethrown with an "Equipe: "
                // prefix.
                throw new Exception("Equipe: " + InnerException.Exception(ex));
            }
        }

        public Equipe BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var existe = _context.Equipe.FirstOrDefault(x => x.GUID == guid);
            if (existe != null)
                return existe;

            string result = ObterPorGuid("SincronizaEquipe", empresa.GUID, guid);

            List<Equipe> retorno = JsonConvert.DeserializeObject<List<Equipe>>(result);

            // An empty reply returns null rather than reaching Sincroniza, which treats an empty
            // list as a full sync.
            if (!retorno.Any())
                return null;
            Sincroniza(empresa, retorno.ToList());

            return _context.Equipe.FirstOrDefault(x => x.GUID == guid);
        }

    }
}
