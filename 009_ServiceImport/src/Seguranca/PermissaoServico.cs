/*
 * Imports authorizations from the server. Sincroniza groups the incoming records by GrupoId. For
 * each group it first removes local records of that group that are missing from the incoming list,
 * unless removerAusentes is false. It then upserts each incoming record, matched by GUID and
 * group, but only when the referenced Autorizavel exists locally. BuscaOuCriacaoPorGuid fetches
 * one record by guid and syncs it with removal turned off.
 */
using Models;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Resource;
using Repository.dbo;
using Models.dbo;
using Newtonsoft.Json;
using Repository.Seguranca;
using ViewModels;

namespace ServiceImport.Seguranca
{
    public class PermissaoServico : BaseServico
    {
        public PermissaoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public PermissaoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public void Sincroniza(Empresa empresa, List<Autorizacao> retornoObjetos, bool removerAusentes = true)
        {
            try
            {
                // An empty list triggers a full fetch from the server; a failed fetch throws the
                // response text, which the catch below wraps.
                if (!retornoObjetos.Any())
                {
                    var result = ObterDados("/api/SincronizaAutorizacao/GetTodos?guid=");
                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Autorizacao>>(result.Message);
                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                // Only groups that appear in the incoming list are touched; local groups with no
                // incoming records stay as they are.
                foreach (var grupo in retornoObjetos.GroupBy(g => g.GrupoId))
                {
                    foreach (var item in _context.Autorizacao.Where(x => x.GrupoId == grupo.Key).ToList())
                    {
                        // Presence is judged by AutorizavelChave plus GrupoId, not by GUID.
                        // Example: with local (A, g1) and incoming only (B, g1), A is removed when
                        // removerAusentes is true.
                        if (removerAusentes && !retornoObjetos.Any(t => t.AutorizavelChave == item.AutorizavelChave && t.GrupoId == item.GrupoId))
                        {
                            _context.Autorizacao.Remove(item);
                        }
                    }

                    foreach (var item in grupo)
                    {
                        Guid gg = Guid.Parse(item.GUID.ToString());
                        // An existing record counts as a match only when both its GUID and its
                        // group agree.
                        var objSalvar = _context.Autorizacao.FirstOrDefault(x => x.GUID == gg && x.GrupoId == grupo.Key);
                        if (objSalvar == null)
                        {
                            objSalvar = new Autorizacao();
                        }

                        // Records whose AutorizavelID has no local Autorizavel are skipped without
                        // notice, neither added nor updated.
                        if (_context.Autorizavel.FirstOrDefault(x => x.ID == item.AutorizavelID) != null)
                        {
                            objSalvar.GUID = item.GUID;
                            objSalvar.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                            objSalvar.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                            objSalvar.AutorizavelChave = item.AutorizavelChave;
                            objSalvar.GrupoId = item.GrupoId;
                            objSalvar.AutorizavelID = item.AutorizavelID;

                            // ID 0 marks an instance created above; it is new to the context and
                            // must be added before the save.
                            if (objSalvar.ID == 0)
                            {
                                objSalvar.GUID = item.GUID;
                                _context.Autorizacao.Add(objSalvar);
                            }
                            // Removals queued earlier are committed by the next Save call as well.
                            _context.Save();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Permissão: " + InnerException.Exception(ex));
            }
        }

        public Autorizacao BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            Autorizacao autorizacao = _context.Autorizacao.FirstOrDefault(x => x.GUID == guid);
            if (autorizacao != null)
            {
                return autorizacao;
            }

            var objetoRetorno = JsonConvert.DeserializeObject<List<Autorizacao>>(ObterPorGuid("SincronizaAutorizacao", empresa.GUID, guid));
            if (!objetoRetorno.Any())
            {
                return null;
            }

            // The list holds only the fetched record, so removal is turned off; otherwise every
            // other authorization in its group would be deleted.
            Sincroniza(empresa, objetoRetorno.ToList(), false);
            autorizacao = _context.Autorizacao.FirstOrDefault(x => x.GUID == guid);
            return autorizacao;
        }
    }
}
