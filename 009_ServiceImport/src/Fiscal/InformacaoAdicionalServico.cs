/*
 * Imports additional-information records from the remote API into the local context, keyed by
 * GUID. Sincroniza rewrites Nome, Tipo, Descricao, Edicao and EmpresaID on each record, inserts
 * records it has not seen before, and saves after each one. BuscaOuCriacaoPorGuid returns the
 * local record or pulls that single record through Sincroniza.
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
    public class InformacaoAdicionalServico : BaseServico
    {
        #region Construtor
        public InformacaoAdicionalServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public InformacaoAdicionalServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }
        #endregion

        #region Sincroniza
        public void Sincroniza(Models.dbo.Empresa empresa, List<Models.Fiscal.InformacaoAdicional> retornoObjetos)
        {
            try
            {
                // A caller passing an empty list gets the full remote set imported instead.
                if (!retornoObjetos.Any())
                {
                    var retornoString = ObterDados("/api/SincronizaInformacaoAdicional/GetTodos?guid=");
                    if (retornoString.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Models.Fiscal.InformacaoAdicional>>(retornoString.Message);
                    }
                    else
                    {
                        throw new Exception(retornoString.Message);
                    }
                }
                foreach (var objeto in retornoObjetos)
                {
                    // Guid.Parse throws on a malformed GUID, which stops the loop for the
                    // remaining records.
                    Guid guid = Guid.Parse(objeto.GUID.ToString());
                    var objetoExiste = _context.InformacaoAdicional
                        .FirstOrDefault(x => x.GUID == guid);

                    if (objetoExiste == null)
                        objetoExiste = new Models.Fiscal.InformacaoAdicional();

                    // Edicao is overwritten on every run, while Inclusao below is written only at
                    // insert.
                    objetoExiste.Edicao = Convert.ToDateTime(objeto.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = objeto.Nome;
                    objetoExiste.Tipo = objeto.Tipo;
                    objetoExiste.Descricao = objeto.Descricao;

                    // ID 0 is taken as "not stored yet", so GUID and Inclusao are written only
                    // then.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(objeto.InclusaoFormatado);
                        objetoExiste.GUID = objeto.GUID;
                        _context.InformacaoAdicional.Add(objetoExiste);
                    }
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the try is reported with the "Informação Adicional" prefix.
                throw new Exception("Informação Adicional: " + InnerException.Exception(ex, false));
            }
        }
        #endregion

        #region BuscaOuCriacaoPorGuid
        public Models.Fiscal.InformacaoAdicional BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            var retorno = _context.InformacaoAdicional
                .FirstOrDefault(x => x.GUID == guid);

            if (retorno != null)
            {
                return retorno;
            }

            // On a local miss, only this GUID is requested remotely. An empty reply returns null
            // rather than reaching Sincroniza's full-download branch.
            var json = ObterPorGuid("SincronizaInformacaoAdicional", empresa.GUID, guid);
            var lista = JsonConvert.DeserializeObject<List<Models.Fiscal.InformacaoAdicional>>(json);
            if (!lista.Any())
            {
                return null;
            }
            Sincroniza(empresa, lista.ToList());

            // Re-reads by GUID, giving null if the reply did not contain it.
            return _context.InformacaoAdicional.FirstOrDefault(x => x.GUID == guid);
        }
        #endregion
    }
}
