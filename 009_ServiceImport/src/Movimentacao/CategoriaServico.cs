/*
 * Synchronises product categories from the remote sync API into the local context, keyed by GUID
 * and assigned to the given company. Sincroniza upserts a supplied list or, when it is empty, the
 * full list fetched from the server. BuscaOuCriacaoPorGuid serves a local hit directly and
 * otherwise pulls that one category through Sincroniza before reading it back.
 */
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    public class CategoriaServico : BaseServico
    {
        public CategoriaServico(EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        { }

        public CategoriaServico(ref EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        { }

        public void Sincroniza(Models.dbo.Empresa empresa, List<Categoria> retornoObjetos)
        {
            try
            {
                // An empty list means a full fetch from GetTodos. A failed response is thrown with
                // the server's message and then wrapped with the "Categoria: " prefix.
                if (retornoObjetos.Any() == false)
                {
                    GenericSimpleResult apiRetorno = ObterDados("/api/SincronizaCategoria/GetTodos?guid=");
                    if (apiRetorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Categoria>>(apiRetorno.Message);
                    }
                    else
                    {
                        throw new Exception(apiRetorno.Message);
                    }
                }

                foreach (var item in retornoObjetos)
                {
                    Guid guid = Guid.Parse(item.GUID.ToString());
                    var categoria = _context.Categoria.FirstOrDefault(x => x.GUID == guid);

                    if (categoria == null)
                    {
                        categoria = new Categoria();
                    }

                    categoria.Codigo = item.Codigo;
                    categoria.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    categoria.EmpresaID = empresa.ID;
                    categoria.Nome = item.Nome;
                    categoria.Imagem = item.Imagem;
                    categoria.Status = item.Status;
                    // Creation date and GUID are written only on insert, so they keep their first
                    // values across later syncs. The edit date is refreshed from the server every
                    // time.
                    if (categoria.ID == 0)
                    {
                        categoria.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        categoria.GUID = item.GUID;
                        _context.Categoria.Add(categoria);
                    }
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Categoria: " + InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// This returns null when the server returns an empty list for the GUID. The non-empty
        /// check keeps Sincroniza from treating the call as a request for every category.
        /// </summary>
        public Categoria BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            var categoria = _context.Categoria.FirstOrDefault(x => x.GUID == guid);
            if (categoria != null)
            {
                return categoria;
            }

            string jsonText = ObterPorGuid("SincronizaCategoria", empresa.GUID, guid);
            var objetos = JsonConvert.DeserializeObject<List<Categoria>>(jsonText);
            if (!objetos.Any())
            {
                return null;
            }
            Sincroniza(empresa, objetos.ToList());
            return _context.Categoria.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
