/*
 * Imports permission groups from the server into the local context, either from a list passed in
 * or, when that list is empty, from the full list fetched with ObterDados. Each item is upserted
 * by its string Id, tied to the given company and saved at once. BuscaOuCriacaoPorGuid looks
 * locally first. On a miss it fetches the single record by guid, feeds it through Sincroniza and
 * then reads it again, so Sincroniza's upsert is what makes the record appear.
 */
using Models;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Resource;
using Repository.dbo;
using Models.dbo;
using Newtonsoft.Json;
using Repository.Seguranca;
using ViewModels;
using ServiceImport.Seguranca;

namespace ServiceImport.Seguranca
{
    public class GrupoPermissaoServico : BaseServico
    {
        public GrupoPermissaoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public GrupoPermissaoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public void Sincroniza(Empresa empresa, List<GrupoPermissao> retornoObjetos)
        {
            try
            {
                // An empty list means "sync everything": the server's list replaces it, and a
                // failed fetch is thrown with the response text.
                if (!retornoObjetos.Any())
                {
                    var result = ObterDados("/api/SincronizaGrupoPermissao/GetTodos?guid=");
                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<GrupoPermissao>>(result.Message);
                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                foreach (var item in retornoObjetos)
                {
                    // An item with no Name ends the whole sync; later items are not processed,
                    // while earlier ones are already saved.
                    if (string.IsNullOrEmpty(item.Name))
                    {
                        return;
                    }

                    bool add = false;
                    // Matching is by the string Id, and a new instance is flagged so that it is
                    // added to the set only once.
                    GrupoPermissao grupoPermissao = _context.GrupoPermissao.FirstOrDefault(x => x.Id == item.Id);
                    if (grupoPermissao == null)
                    {
                        grupoPermissao = new GrupoPermissao();
                        add = true;
                    }

                    grupoPermissao.Id = item.Id;
                    grupoPermissao.EmpresaID = empresa.ID;
                    grupoPermissao.Name = item.Name;
                    grupoPermissao.Descricao = item.Descricao;
                    // The access window is parsed from the formatted strings, which must be in a
                    // form TimeSpan.Parse accepts, such as "08:00:00"; any other text throws and
                    // is wrapped by the catch below.
                    grupoPermissao.AcessoHoraInicio = TimeSpan.Parse(item.AcessoHoraInicioFormatado);
                    grupoPermissao.AcessoHoraFim = TimeSpan.Parse(item.AcessoHoraFimFormatado);
                    grupoPermissao.AcessoDomingo = item.AcessoDomingo;
                    grupoPermissao.AcessoSegunda = item.AcessoSegunda;
                    grupoPermissao.AcessoTerca = item.AcessoTerca;
                    grupoPermissao.AcessoQuarta = item.AcessoQuarta;
                    grupoPermissao.AcessoQuinta = item.AcessoQuinta;
                    grupoPermissao.AcessoSexta = item.AcessoSexta;
                    grupoPermissao.AcessoSabado = item.AcessoSabado;
                    
                    if (add)
                    {
                        _context.GrupoPermissao.Add(grupoPermissao);
                    }

                    // Saving after each item means a failure part way through keeps the items
                    // already written.
                    _context.Save();
                }
            }
            catch(Exception ex)
            {
                // Every error, including the fetch failure above, is rethrown with a "Grupo de
                // Permissão: " prefix.
                throw new Exception("Grupo de Permissão: " + InnerException.Exception(ex));
            }
        }

        public GrupoPermissao BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            // Id is a string, so the guid is compared in its default lowercase hyphenated text
            // form.
            GrupoPermissao grupoPermissao = _context.GrupoPermissao.FirstOrDefault(x => x.Id == guid.ToString());
            if (grupoPermissao != null)
            {
                return grupoPermissao;
            }

            var objetoRetorno = JsonConvert.DeserializeObject<List<GrupoPermissao>>(ObterPorGuid("SincronizaGrupoPermissao", empresa.GUID, guid));
            if (!objetoRetorno.Any())
            {
                // An empty server reply gives null rather than an error.
                return null;
            }
            Sincroniza(empresa, objetoRetorno.ToList());
            // Sincroniza returns nothing, so the record is read again here; this is null if the
            // item was not saved, for example because its Name was empty.
            grupoPermissao = _context.GrupoPermissao.FirstOrDefault(x => x.Id == guid.ToString());
            return grupoPermissao;
        }
    }
}
