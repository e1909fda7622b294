/*
 * Copies section (Secao) records from the remote sync API into the local context, matching them by
 * GUID. Sincroniza inserts or updates each record in a list. Given an empty list, it first
 * downloads every remote section through ObterDados. BuscaOuCriacaoPorGuid answers from the
 * database when it can. Otherwise it fetches the single record with ObterPorGuid, passes it to
 * Sincroniza, and reads the saved row back.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    public class SecaoServico : BaseServico
    {
        public SecaoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Same behaviour as the constructor above; the ref argument is forwarded and never
        /// reassigned.
        /// </summary>
        public SecaoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public void Sincroniza(Models.dbo.Empresa empresa, List<Secao> retornoObjetos)
        {
            try
            {
                // No records supplied triggers a full import. A failed call throws its message,
                // which the catch then prefixes with the entity label.
                if (!retornoObjetos.Any())
                {
                    //sincroniza todos
                    GenericSimpleResult retorno = ObterDados("/api/SincronizaSecao/GetTodos?guid=");
                    if (retorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Secao>>(retorno.Message);
                    }
                    else
                    {
                        throw new Exception(retorno.Message);
                    }
                }

                foreach (Secao item in retornoObjetos)
                {
                    Guid guid = Guid.Parse(item.GUID.ToString());
                    // A row with the same GUID is reused, so running the import twice updates rows
                    // instead of duplicating them.
                    Secao objetoExiste = _context.Secao.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new Secao();
                    }

                    objetoExiste.Codigo = item.Codigo;
                    // Edicao always takes the source's edit date. Inclusao, below, is copied only
                    // when the row is created.
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;

                    // ID 0 identifies the entity created in this pass, because a row loaded from
                    // the context already has its stored key.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;
                        _context.Secao.Add(objetoExiste);
                    }

                    // Each section is saved as soon as it is processed, so an exception partway
                    // through keeps the sections saved before it.
                    _context.Save();
                }
            }
            catch (Exception e)
            {
                // The entity label is prepended so that the caller can tell which import failed.
                throw new Exception("Seção: " + InnerException.Exception(e));
            }
        }

        public Models.Movimentacao.Secao BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            Models.Movimentacao.Secao retorno = _context.Secao.FirstOrDefault(x => x.GUID == guid);
            if (retorno != null)
            {
                return retorno;
            }
            var response = JsonConvert.DeserializeObject<List<Secao>>(ObterPorGuid("SincronizaSecao", empresa.GUID, guid));
            // An empty response returns null without calling Sincroniza, because an empty list
            // there would start a full import.
            if (!response.Any())
            {
                return null;
            }
            Sincroniza(empresa, response.ToList());

            // This query finds the row only if the remote record carries the requested GUID.
            return _context.Secao.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
