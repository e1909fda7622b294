/*
 * Imports movement menus from the sync server into the local database and mirrors each menu's
 * items and each item's sub-items by GUID. Sincroniza works on the records it is handed, or
 * downloads the full list when handed an empty list. It then upserts one menu at a time: it
 * removes local children the server no longer lists and saves before moving on. Price, product and
 * category references go through their own services, created on the same context; their lookups
 * may import the referenced record first. BuscaOuCriacaoPorGuid lets other services get a menu by
 * GUID and imports it on demand.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using Repository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    public class MenuMovimentacaoServico : BaseServico
    {
        public MenuMovimentacaoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        /// <summary>
        /// Behaves like the other constructor; the ref parameter is passed on by value, so the
        /// caller's variable is never reassigned.
        /// </summary>
        public MenuMovimentacaoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        /// <summary>
        /// An empty list is the signal for a full import, so a caller wanting one record must pass
        /// a non-empty list. A null list fails inside the try and is reported like any other error.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<MenuMovimentacao> retornoObjetos)
        {
            try
            {
                if (!retornoObjetos.Any())
                {
                    // A failed request ends the import with the server's message before any record
                    // is touched.
                    var retorno = ObterDados("/api/SincronizaMenuMovimentacao/GetTodos?guid=");
                    if (retorno.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<MenuMovimentacao>>(retorno.Message);
                    else
                        throw new Exception(retorno.Message);
                }

                foreach (var item in retornoObjetos)
                {
                    // Guid.Parse throws on text that isn't a GUID, which aborts this menu and
                    // every menu after it.
                    var GUID = Guid.Parse(item.GUID.ToString());

                    var objetoExiste = _context.MenuMovimentacao.FirstOrDefault(x => x.GUID == GUID);
                    if (objetoExiste == null)
                        objetoExiste = new MenuMovimentacao();

                    // Edicao is stamped with local time on every import, even if nothing changed.
                    // The menu is always tied to the company passed in, whatever the server sent.
                    objetoExiste.Edicao = DateTime.Now;
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Status = item.Status;
                    objetoExiste.Ativo = item.Ativo;
                    objetoExiste.Nome = item.Nome;
                    objetoExiste.Tipo = item.Tipo;

                    // A menu without a price GUID stops the whole import here.
                    if (String.IsNullOrEmpty(item.PrecoGuid))
                        throw new Exception("Menu : Preço não encontrado -> " + item.PrecoGuid);

                    var PrecoGuid = Guid.Parse(item.PrecoGuid);
                    // A fresh PrecoServico on the same context imports the price first if it isn't
                    // stored locally. When the lookup still returns null, PrecoID keeps whatever
                    // value it already had.
                    PrecoServico PrecoServico = new PrecoServico(_context, _caminhoServidor, _guid, _token);
                    var PrecoID = PrecoServico.BuscaOuCriacaoPorGuid(empresa, PrecoGuid);
                    if (PrecoID != null)
                    {
                        objetoExiste.PrecoID = PrecoID.ID;
                    }

                    // Deletes local items whose GUID is absent from the incoming menu. For
                    // example, local A and B against incoming B and C deletes A; the loop below
                    // then updates B and creates C. Walking from the last index down keeps the
                    // indexes still to visit valid if a removal shrinks the collection.
                    for (int i = objetoExiste.MenuMovimentacaoItem.Count - 1; i >= 0; i--)
                    {
                        if (item.MenuMovimentacaoItem.All(x => x.GUID != objetoExiste.MenuMovimentacaoItem.ElementAt(i).GUID))
                        {
                            _context.MenuMovimentacaoItem.Remove(objetoExiste.MenuMovimentacaoItem.ElementAt(i));
                        }
                    }

                    foreach (var menuMovimentacaoItem in item.MenuMovimentacaoItem)
                    {
                        var objetoItem = objetoExiste.MenuMovimentacaoItem.FirstOrDefault(x => x.GUID == menuMovimentacaoItem.GUID);
                        // A new item gets the parent's current ID, which is still 0 while the menu
                        // itself is new. It is also added to the parent's collection below.
                        if (objetoItem == null)
                        {
                            objetoItem = new MenuMovimentacaoItem();
                            objetoItem.MenuMovimentacaoID = objetoExiste.ID;
                        }

                        objetoItem.Sequencia = menuMovimentacaoItem.Sequencia;
                        objetoItem.Pausar = menuMovimentacaoItem.Pausar;
                        objetoItem.GUID = menuMovimentacaoItem.GUID;
                        objetoItem.Nome = menuMovimentacaoItem.Nome;
                        objetoItem.CategoriaOrdem = menuMovimentacaoItem.CategoriaOrdem;

                        // An empty product GUID clears the product link. A GUID that resolves to
                        // nothing leaves the previous link in place.
                        if (!String.IsNullOrEmpty(menuMovimentacaoItem.ItemGuid))
                        {
                            var ItemGuid = Guid.Parse(menuMovimentacaoItem.ItemGuid);
                            ProdutoServico ProdutoServico = new ProdutoServico(_context, _caminhoServidor, _guid, _token);
                            var ItemID = ProdutoServico.BuscaOuCriacaoPorGuid(empresa, ItemGuid);
                            if (ItemID != null)
                            {
                                objetoItem.ItemID = ItemID.ID;
                            }
                        }
                        else
                        {
                            objetoItem.ItemID = null;
                        }

                        // Category follows the same rule: empty clears the link, and an unresolved
                        // GUID keeps the old one.
                        if (!String.IsNullOrEmpty(menuMovimentacaoItem.CategoriaGuid))
                        {
                            var CategoriaGuid = Guid.Parse(menuMovimentacaoItem.CategoriaGuid);
                            CategoriaServico CategoriaServico = new CategoriaServico(_context, _caminhoServidor, _guid, _token);
                            var CategoriaID = CategoriaServico.BuscaOuCriacaoPorGuid(empresa, CategoriaGuid);
                            if (CategoriaID != null)
                            {
                                objetoItem.CategoriaID = CategoriaID.ID;
                            }
                        }
                        else
                        {
                            objetoItem.CategoriaID = null;
                        }

                        // Sub-items are reconciled against the incoming item the same way items
                        // are against the menu, deleting those the server no longer lists.
                        for (int i = objetoItem.MenuMovimentacaoItemSub.Count - 1; i >= 0; i--)
                        {
                            if (menuMovimentacaoItem.MenuMovimentacaoItemSub.All(x => x.GUID != objetoItem.MenuMovimentacaoItemSub.ElementAt(i).GUID))
                            {
                                _context.MenuMovimentacaoItemSub.Remove(objetoItem.MenuMovimentacaoItemSub.ElementAt(i));
                            }
                        }

                        foreach (var menuMovimentacaoItemSub in menuMovimentacaoItem.MenuMovimentacaoItemSub)
                        {
                            var objetoItemSub = objetoItem.MenuMovimentacaoItemSub.FirstOrDefault(x => x.GUID == menuMovimentacaoItemSub.GUID);
                            if (objetoItemSub == null)
                            {
                                // A sub-item's GUID is set only on creation, because an existing
                                // one was matched by that same GUID.
                                objetoItemSub = new MenuMovimentacaoItemSub();
                                objetoItemSub.MenuMovimentacaoItemID = objetoItem.ID;
                                objetoItemSub.GUID = menuMovimentacaoItemSub.GUID;
                            }

                            objetoItemSub.Sequencia = menuMovimentacaoItemSub.Sequencia;
                            objetoItemSub.Pausar = menuMovimentacaoItemSub.Pausar;

                            // Unlike the item's product, a sub-item must name a product; an empty
                            // GUID aborts the whole import.
                            if (!String.IsNullOrEmpty(menuMovimentacaoItemSub.ItemGuid))
                            {
                                var ItemGuid = Guid.Parse(menuMovimentacaoItemSub.ItemGuid);
                                ProdutoServico ProdutoServico = new ProdutoServico(_context, _caminhoServidor, _guid, _token);
                                var ItemID = ProdutoServico.BuscaOuCriacaoPorGuid(empresa, ItemGuid);
                                if (ItemID != null)
                                {
                                    objetoItemSub.ItemID = ItemID.ID;
                                }
                            }
                            else
                            {
                                throw new Exception("Item do SubItem não encontrado");
                            }

                            // ID 0 marks an entity not yet stored, so only newly created sub-items
                            // are attached; matched ones are already in the collection.
                            if (objetoItemSub.ID == 0)
                            {
                                objetoItem.MenuMovimentacaoItemSub.Add(objetoItemSub);
                            }
                        }

                        // Same rule for items: only new ones are attached to the menu.
                        if (objetoItem.ID == 0)
                        {
                            objetoExiste.MenuMovimentacaoItem.Add(objetoItem);
                        }
                    }

                    // GUID and Inclusao are set only for a new menu, so an existing menu keeps its
                    // creation time.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.GUID = item.GUID;
                        objetoExiste.Inclusao = DateTime.Now;
                        _context.MenuMovimentacao.Add(objetoExiste);
                    }

                    // Saving per menu means a failure on a later menu leaves the earlier ones
                    // already saved.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Only text derived from the caught exception is kept, under a "Menu: " prefix;
                // the original is not attached as InnerException.
                throw new Exception("Menu: " + InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Returns the local menu by GUID, or asks the server for just that menu and imports it.
        /// The empty-reply check matters because Sincroniza treats an empty list as a request for
        /// every menu. The final query can still return null if the imported record carries a
        /// different GUID.
        /// </summary>
        public MenuMovimentacao BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var retorno = _context.MenuMovimentacao.FirstOrDefault(x => x.GUID == guid);
            if (retorno != null)
                return retorno;
            var objeto = JsonConvert.DeserializeObject<List<MenuMovimentacao>>(ObterPorGuid("SincronizaMenuMovimentacao", empresa.GUID, guid));
            if (!objeto.Any())
                return null;
            Sincroniza(empresa, objeto.ToList());
            return _context.MenuMovimentacao.FirstOrDefault(x => x.GUID == guid);
        }

    }
}
