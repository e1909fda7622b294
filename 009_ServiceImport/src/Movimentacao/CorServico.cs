/*
 * Copies colour (Cor) records from a remote server into the local Entity Framework context for a
 * company. Sincroniza upserts a list of colours by GUID and downloads the full list from the
 * server when it is given an empty one. BuscaOuCriacaoPorGuid checks the local table first, then
 * queries the server for one GUID, passes that result through Sincroniza and reads the stored row
 * back.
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
    public class CorServico : BaseServico
    {

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="context">Contexto Entity Framework.</param>
        public CorServico(Models.EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="context">Contexto Entity Framework.</param>
        public CorServico(ref Models.EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Upserts each colour by GUID and saves after every item, so items handled before a
        /// failure stay saved. An empty list means "sync everything": the full list is fetched from
        /// the server and used in its place.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<Cor> retornoObjetos)
        {
            try
            {
                if (!retornoObjetos.Any())
                {
                    var retorno = ObterDados("/api/SincronizaCor/GetTodos?guid=");

                    if (retorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Cor>>(retorno.Message);
                    }
                    else
                    {
                        throw new Exception(retorno.Message);
                    }
                }
                foreach (var item in retornoObjetos)
                {
                    var guid = Guid.Parse(item.GUID.ToString());
                    var objetoExiste = _context.Cor.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new Cor();
                    }

                    objetoExiste.Codigo = item.Codigo;
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;

                    // A zero ID marks a colour that is not yet stored. Only then are Inclusao and
                    // GUID copied and the entity added, so existing rows keep their first creation
                    // date and GUID while Codigo, Edicao, EmpresaID and Nome are overwritten on
                    // every sync.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;

                        _context.Cor.Add(objetoExiste);
                    }

                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an unsuccessful server response, is rethrown as a new
                // Exception whose message is "Cor: " plus the text built by
                // InnerException.Exception.
                throw new Exception("Cor: " + InnerException.Exception(ex, false));
            }
        }

        public Cor BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var cor = _context.Cor.FirstOrDefault(x => x.GUID == guid);
            if (cor != null)
            {
                return cor;
            }
            // Reached only when the colour is not stored locally. Sincroniza is called only when
            // the server list has items, so it upserts just those items and does not download
            // every colour.
            var buscaServidor = ObterPorGuid("SincronizaCor", empresa.GUID, guid);
            var listaCoresServidor = JsonConvert.DeserializeObject<List<Cor>>(buscaServidor);

            if (!listaCoresServidor.Any())
            {
                return null;
            }
            Sincroniza(empresa, listaCoresServidor.ToList());

            return _context.Cor.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
