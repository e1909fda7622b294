/*
 * Brings size (Tamanho) records from the remote sync API into the local database, matched by GUID.
 * Sincroniza inserts or updates each given record. Given an empty list, it first downloads all
 * remote sizes through ObterDados. BuscaOuCriacaoPorGuid returns the local row when one exists.
 * Otherwise it fetches just that GUID with ObterPorGuid, stores it through Sincroniza, and reads
 * it back.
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
    public class TamanhoServico : BaseServico
    {
        public TamanhoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Identical in effect to the other constructor: the context reaches the base unchanged and
        /// the ref variable is not written.
        /// </summary>
        public TamanhoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public void Sincroniza(Models.dbo.Empresa empresa, List<Tamanho> retornoObjetos)
        {
            try
            {
                // An empty list stands for "all sizes"; on an unsuccessful response, the API
                // message becomes the exception text.
                if (!retornoObjetos.Any())
                {
                    //sincroniza todos
                    GenericSimpleResult retorno = ObterDados("/api/SincronizaTamanho/GetTodos?guid=");
                    if (retorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Tamanho>>(retorno.Message);
                    }
                    else
                    {
                        throw new Exception(retorno.Message);
                    }
                }

                foreach (Tamanho item in retornoObjetos)
                {
                    Guid guid = Guid.Parse(item.GUID.ToString());
                    // Lookup by GUID makes the import repeatable. A size seen before is updated,
                    // and a new one is built with ID 0.
                    Tamanho objetoExiste = _context.Tamanho.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new Tamanho();
                    }

                    objetoExiste.Codigo = item.Codigo;
                    // The edit date arrives as formatted text and is parsed with the current
                    // culture. Text that does not parse throws, and the catch rewraps it.
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;

                    // Only a newly built entity has ID 0. Its GUID and creation date are set here,
                    // and later syncs leave them as they are.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;
                        _context.Tamanho.Add(objetoExiste);
                    }

                    // Save runs once per size, so every record processed before a failure remains
                    // stored.
                    _context.Save();
                }
            }
            catch (Exception e)
            {
                // The "Tamanho: " prefix marks which import failed.
                throw new Exception("Tamanho: " + InnerException.Exception(e));
            }
        }

        public Models.Movimentacao.Tamanho BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            Models.Movimentacao.Tamanho retorno = _context.Tamanho.FirstOrDefault(x => x.GUID == guid);
            if (retorno != null)
            {
                return retorno;
            }

            var response = JsonConvert.DeserializeObject<List<Tamanho>>(ObterPorGuid("SincronizaTamanho", empresa.GUID, guid));
            // Null is returned before Sincroniza is called, because passing an empty list to it
            // would download every size.
            if (!response.Any())
            {
                return null;
            }
            Sincroniza(empresa, response.ToList());

            // The lookup is repeated so that the caller gets the saved, tracked row instead of the
            // deserialized object.
            return _context.Tamanho.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
