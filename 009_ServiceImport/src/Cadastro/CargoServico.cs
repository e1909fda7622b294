/*
 * Imports job-title (Cargo) records from the remote sync API into the local EntitiesContext,
 * matching them by GUID. Sincroniza inserts or updates a list of records, and downloads the whole
 * remote set first when it is given an empty list. BuscaOuCriacaoPorGuid looks up one GUID
 * locally. If the GUID is missing, it pulls the record from the API, passes it through Sincroniza
 * and reads it back. Both methods use the context and the HTTP helpers inherited from BaseServico.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Cadastro
{
    public class CargoServico : BaseServico
    {
        public CargoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Behaves the same as the overload above: the context is only passed on to the base and
        /// never assigned, so the caller's variable is left unchanged.
        /// </summary>
        public CargoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public void Sincroniza(Models.dbo.Empresa empresa, List<Cargo> retornoObjetos)
        {
            try
            {
                // An empty list means "sync everything". A null list makes Any() throw, and the
                // catch below rewraps that exception.
                if (!retornoObjetos.Any())
                {
                    //sincroniza todos
                    GenericSimpleResult retorno = ObterDados("/api/SincronizaCargo/GetTodos?guid=");
                    if (retorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Cargo>>(retorno.Message);
                    }
                    else
                    {
                        throw new Exception(retorno.Message);
                    }
                }

                foreach (var item in retornoObjetos)
                {
                    Guid guid = Guid.Parse(item.GUID.ToString());
                    // A matching row is updated in place. Otherwise a new Cargo is created with ID
                    // 0 and receives the same field values.
                    Cargo objetoExiste = _context.Cargo.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new Cargo();
                    }

                    objetoExiste.Codigo = item.Codigo;
                    // Convert.ToDateTime parses the text with the current culture. A null value
                    // gives DateTime.MinValue, and malformed text throws.
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;

                    // Only the entity created just above still has ID 0. GUID and Inclusao are
                    // therefore written once and are not overwritten by later syncs.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.GUID = item.GUID;
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        _context.Cargo.Add(objetoExiste);
                    }

                    // Saving inside the loop commits each record on its own, so if a later item
                    // throws, the earlier ones stay saved.
                    _context.SaveChangesBasic();
                }
            }
            catch (Exception e)
            {
                // Every failure, including parse errors, leaves this method as one exception whose
                // text starts with "Cargo: ".
                throw new Exception("Cargo: " + InnerException.Exception(e));
            }
        }

        public Models.dbo.Cargo BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            Models.dbo.Cargo retorno = _context.Cargo.FirstOrDefault(x => x.GUID == guid);
            if (retorno != null)
            {
                return retorno;
            }
            var response = JsonConvert.DeserializeObject<List<Models.dbo.Cargo>>(ObterPorGuid("SincronizaCargo", empresa.GUID, guid));
            // Returning null here, before calling Sincroniza, matters: an empty list passed to
            // Sincroniza would import the whole remote set instead of this one record.
            if (!response.Any())
            {
                return null;
            }
            Sincroniza(empresa, response.ToList());

            // The record is read again so that the caller gets the entity tracked by the context
            // rather than the deserialized copy.
            return _context.Cargo.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
