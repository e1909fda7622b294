/*
 * Pulls sector records from the remote sync API and upserts them into the local context by GUID,
 * tying each one to the given company and to a local establishment. Sincroniza takes a ready list
 * or, when that list is empty, fetches the full list itself. BuscaOuCriacaoPorGuid returns the
 * local row when it exists. Otherwise it fetches that single record, runs it through Sincroniza,
 * and reads the row back. Both methods share the context and the server settings held by
 * BaseServico.
 */
using Infra.Resource;
using Models;
using Models.Estoque;
using Newtonsoft.Json;
using ServiceImport.Configuracao;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Estoque
{
    public class SetorServico : BaseServico
    {
        public SetorServico(EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        { }

        public SetorServico(ref EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        { }

        /// <summary>
        /// Upserts each incoming sector by GUID and calls Save once per item rather than once at
        /// the end. Any failure is rethrown with a "Setor: " prefix, together with the text that
        /// InnerException.Exception builds from it.
        /// </summary>
        public void Sincroniza(Models.dbo.Empresa empresa, List<Setor> retornoObjetos)
        {
            try
            {
                // An empty list means "sync everything": the full list is fetched from GetTodos,
                // and a failed response is thrown with the server's message.
                if (retornoObjetos.Any() == false)
                {
                    GenericSimpleResult apiRetorno = ObterDados("/api/SincronizaSetor/GetTodos?guid=");
                    if (apiRetorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Setor>>(apiRetorno.Message);
                    }
                    else
                    {
                        throw new Exception(apiRetorno.Message);
                    }
                }

                foreach (var item in retornoObjetos)
                {
                    Guid guid = Guid.Parse(item.GUID.ToString());
                    var setor = _context.Setor.FirstOrDefault(x => x.GUID == guid);

                    if (setor == null)
                    {
                        setor = new Setor();
                    }

                    setor.Codigo = item.Codigo;
                    setor.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    setor.EmpresaID = empresa.ID;
                    setor.Nome = item.Nome;
                    setor.Sigla = item.Sigla;
                    setor.PadraoVenda = item.PadraoVenda;
                    setor.Ativo = item.Ativo;
                    // The establishment GUID is resolved to a local row through EmpresaServico,
                    // which may look it up remotely. A null result leaves EstabelecimentoID as it
                    // was, or at its default on a new row.
                    var estGuid = Guid.Parse(item.EstabelecimentoGuid);
                    var empresaServico = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                    var result = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estGuid);
                    if (result != null)
                    {
                        setor.EstabelecimentoID = result.ID;
                    }
                    // ID 0 marks a row that is not stored yet. Only such rows get the server's
                    // creation date and GUID and are added, so existing rows are updated in place.
                    if (setor.ID == 0)
                    {
                        setor.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        setor.GUID = item.GUID;
                        _context.Setor.Add(setor);
                    }
                    _context.Save();
                }


            }
            catch (Exception ex)
            {
                throw new Exception("Setor: " + InnerException.Exception(ex, false));
            }
        }

        public Setor BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            var setor = _context.Setor.FirstOrDefault(x => x.GUID == guid);
            if (setor != null)
            {
                return setor;
            }

            string jsonText = ObterPorGuid("SincronizaSetor", empresa.GUID, guid);
            var objetos = JsonConvert.DeserializeObject<List<Setor>>(jsonText);
            if (!objetos.Any())
            {
                return null;
            }
            Sincroniza(empresa, objetos.ToList());
            return _context.Setor.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
