/*
 * Upserts tax groups from the remote API into the local context by GUID, rewriting Edicao,
 * EmpresaID and Nome, and saving each group in turn. Sincroniza downloads the full set when given
 * an empty list. BuscaOuCriacaoPorGuid tries the local table, then a one-record remote fetch.
 */
using Infra.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Infra;
using ViewModels.dbo;
using Models;
using ViewModels;

namespace ServiceImport.Fiscal
{
    public class GrupoTributacaoServico : BaseServico
    {
        #region Construtor
        public GrupoTributacaoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public GrupoTributacaoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }
        #endregion

        #region Sincroniza
        public void Sincroniza(Models.dbo.Empresa empresa, List<Models.Fiscal.GrupoTributacao> retornoObjetos)
        {
            try
            {
                // An empty list means every group is downloaded. Otherwise the given list is
                // imported as is.
                if (!retornoObjetos.Any())
                {
                    var retornoString = ObterDados("/api/SincronizaGrupoTributacao/GetTodos?guid=");
                    if (retornoString.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Models.Fiscal.GrupoTributacao>>(retornoString.Message);
                    }
                    else
                    {
                        throw new Exception(retornoString.Message);
                    }
                }
                foreach (var objeto in retornoObjetos)
                {
                    // An unparsable GUID throws here and ends the loop. The error is wrapped by
                    // the catch below.
                    Guid guid = Guid.Parse(objeto.GUID.ToString());
                    var objetoExiste = _context.GrupoTributacao
                        .FirstOrDefault(x => x.GUID == guid);

                    if (objetoExiste == null)
                        objetoExiste = new Models.Fiscal.GrupoTributacao();

                    objetoExiste.Edicao = Convert.ToDateTime(objeto.EdicaoFormatado);
                    // EmpresaID always comes from the empresa argument, so the imported groups
                    // belong to that company.
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = objeto.Nome;

                    // Only rows with ID 0 (not yet stored) get Inclusao and GUID set and are
                    // added. Stored rows keep their original inclusion date.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(objeto.InclusaoFormatado);
                        objetoExiste.GUID = objeto.GUID;
                        _context.GrupoTributacao.Add(objetoExiste);
                    }
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // The message-only constructor means the caught exception is not kept as
                // InnerException.
                throw new Exception("Grupo Tributação: " + InnerException.Exception(ex, false));
            }
        }
        #endregion

        #region BuscaOuCriacaoPorGuid
        public Models.Fiscal.GrupoTributacao BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            var retorno = _context.GrupoTributacao.FirstOrDefault(x => x.GUID == guid);

            if (retorno != null)
            {
                return retorno;
            }

            // An empty reply returns null before Sincroniza, which would treat an empty list as
            // "download all".
            var json = ObterPorGuid("SincronizaGrupoTributacao", empresa.GUID, guid);
            var lista = JsonConvert.DeserializeObject<List<Models.Fiscal.GrupoTributacao>>(json);
            if (!lista.Any())
            {
                return null;
            }
            Sincroniza(empresa, lista.ToList());

            // Returns null if the fetched list lacked this GUID.
            return _context.GrupoTributacao.FirstOrDefault(x => x.GUID == guid);
        }
        #endregion
    }
}
