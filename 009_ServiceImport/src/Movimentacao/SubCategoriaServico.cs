/*
 * Imports subcategory records from the remote sync API, matched by GUID, and links each one to its
 * parent category. Sincroniza inserts or updates the list, fetching the full remote set when the
 * list is empty. For each item it resolves the category GUID through CategoriaServico on the same
 * context, which may itself import the category before the subcategory is saved.
 * BuscaOuCriacaoPorGuid returns a local row, or imports the single remote record through
 * Sincroniza and then reads it back.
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
    public class SubCategoriaServico : BaseServico
    {
        public SubCategoriaServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public SubCategoriaServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public void Sincroniza(Models.dbo.Empresa empresa, List<SubCategoria> retornoObjetos)
        {
            try
            {
                // An empty list pulls every subcategory from the API; a failed response is raised
                // as an exception.
                if (!retornoObjetos.Any())
                {
                    //sincroniza todos
                    GenericSimpleResult retorno = ObterDados("/api/SincronizaSubCategoria/GetTodos?guid=");
                    if (retorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<SubCategoria>>(retorno.Message);
                    }
                    else
                    {
                        throw new Exception(retorno.Message);
                    }
                }

                foreach (SubCategoria item in retornoObjetos)
                {
                    Guid guid = Guid.Parse(item.GUID.ToString());
                    // Records are matched on GUID, so existing rows are updated rather than
                    // inserted again.
                    SubCategoria objetoExiste = _context.SubCategoria.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new SubCategoria();
                    }

                    objetoExiste.Codigo = item.Codigo;
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;
                    // Status is copied on every sync, along with the other editable fields.
                    objetoExiste.Status = item.Status;

                    // The parent link is rebuilt on every sync, and every path through this block
                    // writes CategoriaID. A blank category GUID clears it, and Guid.Parse throws
                    // on text that is not a GUID.
                    if (!string.IsNullOrEmpty(item.CategoriaGuid))
                    {
                        Guid categoriaGuid = Guid.Parse(item.CategoriaGuid);
                        // The category service shares this context and credentials. If the
                        // category is not stored yet, BuscaOuCriacaoPorGuid imports and saves it
                        // before the subcategory below is saved.
                        CategoriaServico categoriaServico = new CategoriaServico(_context, _caminhoServidor, _guid, _token);
                        Models.Movimentacao.Categoria categoria = categoriaServico.BuscaOuCriacaoPorGuid(empresa, categoriaGuid);
                        if (categoria != null)
                        {
                            objetoExiste.CategoriaID = categoria.ID;
                        }
                        else
                        {
                            // A category that cannot be found locally or remotely clears the link
                            // instead of keeping an older CategoriaID.
                            objetoExiste.CategoriaID = null;
                        }
                    }
                    else
                    {
                        objetoExiste.CategoriaID = null;
                    }

                    // Only the subcategory created in this pass has ID 0; it gets GUID and
                    // Inclusao once and is attached to the set.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;
                        _context.SubCategoria.Add(objetoExiste);
                    }

                    // Each subcategory is committed individually, so a failure later in the list
                    // keeps the earlier saves.
                    _context.Save();
                }
            }
            catch (Exception e)
            {
                // Any inner error, including one raised while importing the category, is rewrapped
                // with the "SubCategoria: " prefix.
                throw new Exception("SubCategoria: " + InnerException.Exception(e));
            }
        }

        public Models.Movimentacao.SubCategoria BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            Models.Movimentacao.SubCategoria retorno = _context.SubCategoria.FirstOrDefault(x => x.GUID == guid);
            if (retorno != null)
            {
                return retorno;
            }
            var response = JsonConvert.DeserializeObject<List<SubCategoria>>(ObterPorGuid("SincronizaSubCategoria", empresa.GUID, guid));
            // An empty remote answer returns null, which keeps Sincroniza from treating the empty
            // list as a request to import everything.
            if (!response.Any())
            {
                return null;
            }
            Sincroniza(empresa, response.ToList());

            // The record is read back from the context so that the caller receives the tracked
            // entity with its ID and CategoriaID.
            return _context.SubCategoria.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
