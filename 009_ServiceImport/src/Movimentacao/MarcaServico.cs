/*
 * Copies product brands from the server into the local database, matching by GUID. Sincroniza
 * updates the code, name and edit date, and inserts the brand when it is new.
 * BuscaOuCriacaoPorGuid returns a local brand, importing only that one when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Resource;
using Models;
using Models.Movimentacao;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace ServiceImport.Movimentacao
{
    /// <summary>
    /// Uses the context and connection data stored by BaseServico.
    /// </summary>
    public class MarcaServico : BaseServico
    {
        public MarcaServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public MarcaServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Upserts the given brands, or all brands on the server when the list is empty. Each brand
        /// is saved individually.
        /// </summary>
        public void Sincroniza(Models.dbo.Empresa empresa, List<Marca> retornoObjetos)
        {
            try
            {          
                // A server failure is thrown with the server's text and wrapped with the "Marca: "
                // prefix below.
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult resultadoApi = ObterDados("/api/SincronizaMarca/GetTodos?guid=");
                    if (resultadoApi.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<Marca>>(resultadoApi.Message);
                    else
                        throw new Exception(resultadoApi.Message);
                }

                foreach (var item in retornoObjetos)
                {
                    // The GUID goes through a string round trip. The lookup that follows ignores
                    // EmpresaID, so a match is reassigned to this empresa.
                    var guid = Guid.Parse(item.GUID.ToString());
                    var objetoExiste = _context.Marca.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                        objetoExiste = new Marca();

                    // Codigo, Edicao, EmpresaID and Nome are refreshed on every sync.
                    objetoExiste.Codigo = item.Codigo;
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;

                    // An ID of 0 marks a brand not yet stored. Only then are Inclusao and GUID set
                    // and the row added.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;
                        _context.Marca.Add(objetoExiste);

                    }
                    // Saving after each brand keeps inserts visible to the lookups that follow.
                    _context.Save();

                }
            }
            catch (Exception e)
            {
                // Any failure in the loop or the download surfaces as one Exception prefixed
                // "Marca: ".
                throw new Exception("Marca: " + InnerException.Exception(e));                
            }
        }

        /// <summary>
        /// Imoprta localmente caso nao exista na base local
        /// </summary>
        /// <param name="empresa"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public Marca BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            // A local brand is returned without a server call.
            var objeto = _context.Marca.FirstOrDefault(x => x.GUID == guid);
            if (objeto != null)
                return objeto;

            var json = ObterPorGuid("SincronizaMarca", empresa.GUID, guid);
            var objetos = JsonConvert.DeserializeObject<List<Marca>>(json);
            // An empty server reply would make Sincroniza download every brand.
            if (!objetos.Any())
                return null;
            // Imports the fetched brand, then reads it back from the context.
            Sincroniza(empresa, objetos.ToList());
            return _context.Marca.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
