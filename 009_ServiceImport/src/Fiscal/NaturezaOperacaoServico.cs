/*
 * Synchronises operation-nature records (Codigo and Descricao) from the remote API into the local
 * context, matching by GUID and saving each record after it is copied. Sincroniza imports the
 * given list or, if it is empty, the whole remote set. BuscaOuCriacaoPorGuid looks up one GUID
 * locally, then remotely, and routes any remote result through Sincroniza before reading it back.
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
using ServiceImport.Configuracao;

namespace ServiceImport.Fiscal
{
    public class NaturezaOperacaoServico : BaseServico
    {
        #region Construtor
        public NaturezaOperacaoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor,guid, token)
        {
        }

        public NaturezaOperacaoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }
        #endregion

        #region Sincroniza
        public void Sincroniza(Models.dbo.Empresa empresa, List<Models.Fiscal.NaturezaOperacao> retornoObjetos)
        {
            try
            {
                // An empty argument is replaced by the full downloaded list. A null argument makes
                // Any throw, and the catch wraps it.
                if (!retornoObjetos.Any())
                {
                    var retornoString = ObterDados("/api/SincronizaNaturezaOperacao/GetTodos?guid=");
                    if (retornoString.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Models.Fiscal.NaturezaOperacao>>(retornoString.Message);
                    }
                    else
                    {
                        throw new Exception(retornoString.Message);
                    }
                }
                foreach (var objeto in retornoObjetos)
                {
                    // A malformed GUID makes Guid.Parse throw, ending the import at that record.
                    Guid guid = Guid.Parse(objeto.GUID.ToString());
                    var objetoExiste = _context.NaturezaOperacao
                        .FirstOrDefault(x => x.GUID == guid);

                    if (objetoExiste == null)
                        objetoExiste = new Models.Fiscal.NaturezaOperacao();

                    // Codigo and Descricao are overwritten on every run, so local edits to
                    // existing rows are replaced by the remote values.
                    objetoExiste.Codigo = objeto.Codigo;
                    objetoExiste.Edicao = Convert.ToDateTime(objeto.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Descricao = objeto.Descricao;

                    // Only unsaved rows (ID 0) receive Inclusao and GUID and are added to the set.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(objeto.InclusaoFormatado);
                        objetoExiste.GUID = objeto.GUID;

                        _context.NaturezaOperacao.Add(objetoExiste);
                    }
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Errors are re-raised with the "Natureza Operação" prefix and without the
                // original as InnerException.
                throw new Exception("Natureza Operação: " + InnerException.Exception(ex, false));
            }
        }
        #endregion

        #region BuscaOuCriacaoPorGuid
        public Models.Fiscal.NaturezaOperacao BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            var retorno = _context.NaturezaOperacao.FirstOrDefault(x => x.GUID == guid);

            if (retorno != null)
            {
                return retorno;
            }

            // The request is scoped by both the company GUID and this record's GUID.
            var json = ObterPorGuid("SincronizaNaturezaOperacao", empresa.GUID, guid);
            var lista = JsonConvert.DeserializeObject<List<Models.Fiscal.NaturezaOperacao>>(json);
            // The fetched list should be non-empty; otherwise the full fetch would run.
            if (!lista.Any())
            {
                return null;
            }
            Sincroniza(empresa, lista.ToList());

            // Returns null if the synchronised list did not include this GUID.
            return _context.NaturezaOperacao.FirstOrDefault(x => x.GUID == guid);
        }
        #endregion
    }
    
}
