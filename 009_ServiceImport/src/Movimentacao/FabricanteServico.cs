/*
 * Copies manufacturer (Fabricante) records from a remote server into the local Entity Framework
 * context for a company. Sincroniza upserts a list of manufacturers by GUID, and an empty input
 * list makes it download every manufacturer from the server. BuscaOuCriacaoPorGuid returns a local
 * match when one exists. Otherwise it asks the server for that GUID, runs the result through
 * Sincroniza and then re-reads the local row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using Infra.Resource;

namespace ServiceImport.Movimentacao
{
    public class FabricanteServico : BaseServico
    {

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="context">Contexto Entity Framework.</param>
        public FabricanteServico(Models.EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="context">Contexto Entity Framework.</param>
        public FabricanteServico(ref Models.EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Each manufacturer is saved as soon as it is processed, so a failure partway through
        /// keeps the earlier items. An unsuccessful server response throws before any item is
        /// touched.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<Fabricante> retornoObjetos)
        {
            try
            {
                if (!retornoObjetos.Any())
                {
                    var retorno = ObterDados("/api/SincronizaFabricante/GetTodos?guid=");

                    if (retorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Fabricante>>(retorno.Message);
                    }
                    else
                    {
                        throw new Exception(retorno.Message);
                    }
                }
                
                foreach (var item in retornoObjetos)
                {
                    // The GUID is turned into text and parsed back into a Guid so the lookup
                    // compares Guid values.
                    var guid = Guid.Parse(item.GUID.ToString());
                    var objetoExiste = _context.Fabricante.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new Fabricante();
                    }

                    objetoExiste.Codigo = item.Codigo;
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;

                    // A zero ID means a manufacturer that is not yet stored. Inclusao and GUID are
                    // set only in that case, so an existing row keeps its first creation date,
                    // while Codigo, Edicao, EmpresaID and Nome are refreshed on every sync.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;

                        _context.Fabricante.Add(objetoExiste);
                    }

                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure in a new Exception prefixed with "Fabricante: " and the text
                // from InnerException.Exception.
                throw new Exception("Fabricante: " + InnerException.Exception(ex, false));
            }
        }

        public Fabricante BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var objeto = _context.Fabricante.FirstOrDefault(x => x.GUID == guid);
            if (objeto != null)
            {
                return objeto;
            }

            // Runs only on a local miss. An empty server list returns null. A list with items is
            // handed to Sincroniza, so only those manufacturers are upserted and no full download
            // happens.
            var buscaServidor = ObterPorGuid("SincronizaFabricante", empresa.GUID, guid);
            var listaServidor = JsonConvert.DeserializeObject<List<Fabricante>>(buscaServidor);

            if (!listaServidor.Any())
            {
                return null;
            }

            Sincroniza(empresa, listaServidor.ToList());

            return _context.Fabricante.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
