/*
 * Imports result centers (CentroResultado) from the remote sync API into the local context and
 * matches records by GUID. Sincroniza updates or creates each incoming record and saves after each
 * one; when it is given an empty list it downloads the full set first. BuscaOuCriacaoPorGuid reads
 * the local set first. On a miss it fetches that one record, passes it through Sincroniza and
 * reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Models.Financeiro;
using Models;
using Infra.Resource;

namespace ServiceImport.Financeiro
{
    public class CentroResultadoServico : BaseServico
    {
        public CentroResultadoServico(EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        { }

        public CentroResultadoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        { }

        public void Sincroniza(Models.dbo.Empresa empresa, List<CentroResultado> retornoObjetos)
        {
            try
            {
                // An empty list means sync everything, so the full download replaces the argument.
                // A failed call throws with the server message, and the catch below wraps it with
                // the entity prefix.
                if (!retornoObjetos.Any())
                {
                    var retorno = ObterDados("/api/SincronizaCentroResultado/GetTodos?guid=");
                    if (retorno.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<CentroResultado>>(retorno.Message);
                    else
                        throw new Exception(retorno.Message);
                }

                foreach (var _objeto in retornoObjetos)
                {
                    Guid guid = Guid.Parse(_objeto.GUID.ToString());
                    var objetoExiste = _context.CentroResultado.FirstOrDefault(x => x.GUID == guid);

                    if (objetoExiste == null)
                    {
                        objetoExiste = new CentroResultado();
                    }

                    // Edicao takes the local clock, not a server value, so each sync run refreshes
                    // it even when no other field changed.
                    objetoExiste.Edicao = DateTime.Now;
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Status = _objeto.Status;
                    objetoExiste.Codigo = _objeto.Codigo;
                    objetoExiste.Nome = _objeto.Nome;

                    // ID 0 marks an entity not yet stored. Only then are Inclusao and GUID set, so
                    // an existing row keeps its original GUID and creation time.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = DateTime.Now;
                        objetoExiste.GUID = _objeto.GUID;
                        _context.CentroResultado.Add(objetoExiste);
                    }

                    // Saving inside the loop commits one record at a time, so records handled
                    // before a failure stay stored.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Centro Resultado: " + InnerException.Exception(ex, false));
            }
        }

        public CentroResultado BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            var obj = _context.CentroResultado.FirstOrDefault(x => x.GUID == guid);

            if (obj != null)
            {
                return obj;
            }
            else
            {
                var result = JsonConvert.DeserializeObject<List<CentroResultado>>(ObterPorGuid("SincronizaCentroResultado", empresa.GUID, guid));

                if (!result.Any())
                {
                    return null;
                }
                // The list is non-empty here, so Sincroniza skips the full download and imports
                // only this record before the context is queried again.
                Sincroniza(empresa, result.ToList());

                return _context.CentroResultado.FirstOrDefault(x => x.GUID == guid);
            }
        }
    }
}
