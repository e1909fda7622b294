/*
 * Imports per-branch menu schedules from the cloud service: each header is tied to a branch and
 * holds child items with a field per weekday. Sincroniza upserts headers by GUID and deletes local
 * items missing from the incoming list. It then upserts the remaining items, linking each to its
 * menu through MenuMovimentacaoServico and the header to its branch through EmpresaServico, both
 * built on the same context and credentials. BuscaOuCriacaoPorGuid returns a local hit directly
 * and otherwise fetches one header and runs it through Sincroniza.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using RestSharp;
using ServiceImport.Configuracao;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    public class MenuEstabelecimentoServico : BaseServico
    {
        public MenuEstabelecimentoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public MenuEstabelecimentoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        /// <summary>
        /// An empty list triggers a full download from GetTodos. Any failure, including the two
        /// missing-GUID checks, is rethrown with a "Menu por Estabelecimento: " prefix.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<MenuEstabelecimento> retornoObjetos)
        {
            try
            {
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult resultado = ObterDados("/api/SincronizaMenuEstabelecimento/GetTodos?guid=");
                    if (resultado.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<MenuEstabelecimento>>(resultado.Message);
                    else
                        throw new Exception(resultado.Message);
                }
                foreach (MenuEstabelecimento objeto in retornoObjetos)
                {
                    Guid guidObjeto = Guid.Parse(objeto.GUID.ToString());
                    var objetoExiste = _context.MenuEstabelecimento.FirstOrDefault(x => x.GUID == guidObjeto);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new MenuEstabelecimento();
                    }
                    //Sobreescreve dados só via nuvem aqui nesse Sincroniza

                    objetoExiste.Edicao = DateTime.Now;
                    // Edicao, set just above, takes the local clock and not the cloud's edit time,
                    // unlike the other importers here.
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Status = objeto.Status;
                    objetoExiste.Ativo = objeto.Ativo;
                    objetoExiste.Tipo = objeto.Tipo;

                    // A missing branch GUID aborts the whole batch instead of skipping the record,
                    // and the message carries the empty value.
                    if (string.IsNullOrEmpty(objeto.EstabelecimentoGuid))
                    {
                        throw new Exception("Menu por estabelecimento : Estabelecimento não encontrado -> " + objeto.EstabelecimentoGuid);
                    }
                    var estabelecimentoGuid = Guid.Parse(objeto.EstabelecimentoGuid);
                    EmpresaServico empresaServico = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                    var estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelecimentoGuid);
                    if (estabelecimento != null)
                    {
                        objetoExiste.EstabelecimentoID = estabelecimento.ID;
                    }

                    //tira os existente que nao existe mais
                    for (int i = objetoExiste.MenuEstabelecimentoItem.Count - 1; i >= 0; i--)
                    {
                        // Deletes local items whose GUID is absent from the incoming list. The
                        // loop runs from the last index down, so that if removing an item from the
                        // context also drops it from this collection, the indexes still to be
                        // visited stay valid. Example: local A, B, C against incoming A, C removes
                        // only B.
                        if (objeto.MenuEstabelecimentoItem.All(x => x.GUID != objetoExiste.MenuEstabelecimentoItem.ElementAt(i).GUID))
                            _context.MenuEstabelecimentoItem.Remove(objetoExiste.MenuEstabelecimentoItem.ElementAt(i));
                    }

                    foreach (var menuEstabelecimentoItem in objeto.MenuEstabelecimentoItem )
                    {
                        // Items are matched only within this header's own collection, so an item
                        // with this GUID under another header is not reused here.
                        var menuEstabelecimentoItemExiste = objetoExiste.MenuEstabelecimentoItem.FirstOrDefault(x => x.GUID == menuEstabelecimentoItem.GUID);
                        if (menuEstabelecimentoItemExiste == null)
                        {
                            menuEstabelecimentoItemExiste = new MenuEstabelecimentoItem();
                        }
                        menuEstabelecimentoItemExiste.GUID = menuEstabelecimentoItem.GUID;
                        menuEstabelecimentoItemExiste.Tipo = menuEstabelecimentoItem.Tipo;
                        menuEstabelecimentoItemExiste.Domingo = menuEstabelecimentoItem.Domingo;
                        menuEstabelecimentoItemExiste.SegundaFeira = menuEstabelecimentoItem.SegundaFeira;
                        menuEstabelecimentoItemExiste.TercaFeira = menuEstabelecimentoItem.TercaFeira;
                        menuEstabelecimentoItemExiste.QuartaFeira = menuEstabelecimentoItem.QuartaFeira;
                        menuEstabelecimentoItemExiste.QuintaFeira = menuEstabelecimentoItem.QuintaFeira;
                        menuEstabelecimentoItemExiste.SextaFeira = menuEstabelecimentoItem.SextaFeira;
                        menuEstabelecimentoItemExiste.Sabado = menuEstabelecimentoItem.Sabado;

                        // Every item needs a menu GUID, and an empty one aborts the batch like the
                        // branch check above.
                        if (string.IsNullOrEmpty(menuEstabelecimentoItem.MenuMovimentacaoGuid))
                        {
                            throw new Exception("Menu por estabelecimento : Menu não encontrado -> " + menuEstabelecimentoItem.MenuMovimentacaoGuid);
                        }
                        var menuGuid = Guid.Parse(menuEstabelecimentoItem.MenuMovimentacaoGuid);
                        MenuMovimentacaoServico menuServico = new MenuMovimentacaoServico(_context, _caminhoServidor, _guid, _token);
                        var menu = menuServico.BuscaOuCriacaoPorGuid(empresa, menuGuid);
                        // If the menu cannot be found or created, MenuMovimentacaoID keeps its
                        // previous value.
                        if (menu != null)
                        {
                            menuEstabelecimentoItemExiste.MenuMovimentacaoID = menu.ID;
                        }

                        //Insere o novo k
                        if (menuEstabelecimentoItemExiste.ID == 0)
                        {
                            // New items are attached through the header's collection and are not
                            // added to a context set directly.
                            objetoExiste.MenuEstabelecimentoItem.Add(menuEstabelecimentoItemExiste);
                        }

                    }
                    //Insere o novo k
                    if (objetoExiste.ID == 0)
                    {
                        // GUID and Inclusao are set only for a new header, and Inclusao, like
                        // Edicao, comes from the local clock.
                        objetoExiste.GUID = objeto.GUID;
                        objetoExiste.Inclusao = DateTime.Now;
                        // Save runs once per header inside the loop, after its items are
                        // reconciled, so headers handled before a failing one have already gone
                        // through Save.
                        _context.MenuEstabelecimento.Add(objetoExiste);
                    }

                    //Salva todos as Movientacoes
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Menu por Estabelecimento: " + InnerException.Exception(ex));
            }
        }

        public MenuEstabelecimento BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var objetoExiste = _context.MenuEstabelecimento.FirstOrDefault(x => x.GUID == guid);
            if (objetoExiste != null)
                return objetoExiste;

            // An empty response would make Sincroniza fetch and import every branch menu.
            var resultado = JsonConvert.DeserializeObject<List<MenuEstabelecimento>>(ObterPorGuid("SincronizaMenuEstabelecimento", empresa.GUID, guid));
            //Atualiza os registros conforme os dados do servidor na nuvem
            if (!resultado.Any())
                return null;
            // If the cloud answer names a different GUID, the repeated query below returns null
            // even though a record was imported.
            Sincroniza(empresa, resultado.ToList());
            //Procura novamente
            return _context.MenuEstabelecimento.FirstOrDefault(x => x.GUID == guid);
        }


    }
}
