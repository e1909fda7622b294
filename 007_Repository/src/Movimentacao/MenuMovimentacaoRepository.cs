/*
 * Stores and reads a company's menus (MenuMovimentacao), each holding an ordered list of items
 * that in turn hold sub-items, all through the EntitiesContext handed to the base repository.
 * Salvar validates and checks permission, then either creates the menu through the base Novo or
 * merges the posted item and sub-item tree into the stored one inside a transaction. AtualizarMenu
 * only changes pause flags on that tree. These two report errors as a message in
 * GenericSimpleResult, while Excluir rethrows them. GetJson flattens menus for serialization, and
 * ObterProdutosPeloMenu reads the products of one menu and price list with raw SQL.
 */
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using ViewModels.Delivery;

namespace Repository.Movimentacao
{
    public class MenuMovimentacaoRepository : GenericRepository<MenuMovimentacao>
    {
        public MenuMovimentacaoRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Only records whose Status is Normal come back, so menus soft-deleted by Excluir drop
        /// out; inactive menus are still included.
        /// </summary>
        public IList<MenuMovimentacao> ObterTodosPorEmpresa(int empresaId)
        {
            return context.MenuMovimentacao.Where(w => w.EmpresaID == empresaId && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal).ToList();
        }

        /// <summary>
        /// Same filter as ObterTodosPorEmpresa, narrowed to menus flagged Ativo.
        /// </summary>
        public IList<MenuMovimentacao> ObterTodosAtivosPorEmpresa(int empresaId)
        {
            return context.MenuMovimentacao.Where(w => w.EmpresaID == empresaId && w.Ativo && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal).ToList();
        }

        /// <summary>
        /// On the first failed check this returns with a message and Success not set. Validation
        /// runs inside the transaction, so an early return leaves it uncommitted and disposed.
        /// </summary>
        public GenericSimpleResult Salvar(MenuMovimentacao model, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Nome is required and limited to 80 characters, and a price list (PrecoID)
                    // must be chosen before permission is even checked.
                    if (string.IsNullOrEmpty(model.Nome))
                    {
                        result.Message = "Atenção: Campo Nome Obrigatório";
                        return result;
                    }

                    if (model.Nome.Length > 80)
                    {
                        result.Message = "Limite do campo Nome é 80 caracteres";
                        return result;
                    }

                    if (model.PrecoID == 0)
                    {
                        result.Message = "Campo Preço Obrigatório";
                        return result;
                    }

                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    // ID 0 marks a new menu and anything else marks an edit of a stored one; each
                    // path is authorized against its own route.
                    if (model.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/MenuMovimentacao/Novo", ""))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }

                        Novo(model, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/MenuMovimentacao/Editar", ""))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }

                        var entity = ObterPorId(model.ID);

                        // A menu of another company is reported as not found rather than as
                        // forbidden.
                        if (entity.EmpresaID != usuario.EmpresaID)
                        {
                            result.Message = "Menu não encontrado";
                            return result;
                        }

                        entity.Ativo = model.Ativo;
                        entity.PrecoID = model.PrecoID;
                        entity.Nome = model.Nome;
                        entity.Tipo = model.Tipo;

                        // With Tipo 0 every stored item is deleted and the posted item list is
                        // ignored entirely.
                        if (entity.Tipo == 0)
                        {
                            // Walking from the end keeps the remaining indexes valid while items
                            // are removed.
                            for (int i = entity.MenuMovimentacaoItem.Count - 1; i >= 0; i--)
                            {
                                context.MenuMovimentacaoItem.Remove(entity.MenuMovimentacaoItem.ElementAt(i));
                            };
                        }
                        else
                        {
                            for (int i = entity.MenuMovimentacaoItem.Count - 1; i >= 0; i--)
                            {
                                // Stored items whose ID is absent from the posted list are
                                // deleted; posted items with ID 0 never match a stored ID, so they
                                // keep nothing alive.
                                if (model.MenuMovimentacaoItem.All(x => x.ID != entity.MenuMovimentacaoItem.ElementAt(i).ID))
                                {
                                    context.MenuMovimentacaoItem.Remove(entity.MenuMovimentacaoItem.ElementAt(i));
                                }
                            };

                            // Fallback position for items posted with Sequencia 0. It advances for
                            // every posted item, so Sequencia values 0, 5, 0 are stored as 1, 5,
                            // 3.
                            byte sequencia = 1;
                            foreach (var item in model.MenuMovimentacaoItem)
                            {
                                // ID 0 builds a new item. A nonzero ID that is not in the stored
                                // menu yields null, and that item is skipped without error,
                                // although sequencia still advances.
                                MenuMovimentacaoItem modelItem = item.ID == 0 ? new MenuMovimentacaoItem() : entity.MenuMovimentacaoItem.FirstOrDefault(x => x.ID == item.ID);

                                if (modelItem != null)
                                {
                                    modelItem.MenuMovimentacaoID = entity.ID;
                                    modelItem.Sequencia = item.Sequencia == 0 ? sequencia : item.Sequencia;
                                    modelItem.Pausar = item.Pausar;
                                    modelItem.Nome = item.Nome;
                                    modelItem.ItemID = item.ItemID != null ? item.ItemID : null;
                                    modelItem.CategoriaID = item.CategoriaID != null ? item.CategoriaID : null;
                                    modelItem.CategoriaOrdem = item.CategoriaOrdem;

                                    // Sub-items follow the same rule as items: stored ones missing
                                    // from the posted list are deleted, again walking backwards.
                                    for (int i = modelItem.MenuMovimentacaoItemSub.Count - 1; i >= 0; i--)
                                    {
                                        if (item.MenuMovimentacaoItemSub.All(x => x.ID != modelItem.MenuMovimentacaoItemSub.ElementAt(i).ID))
                                        {
                                            context.MenuMovimentacaoItemSub.Remove(modelItem.MenuMovimentacaoItemSub.ElementAt(i));
                                        }
                                    };


                                    foreach (var subItem in item.MenuMovimentacaoItemSub)
                                    {
                                        MenuMovimentacaoItemSub modelSubItem = subItem.ID == 0 ? new MenuMovimentacaoItemSub() : modelItem.MenuMovimentacaoItemSub.FirstOrDefault(x => x.ID == subItem.ID);

                                        if (modelSubItem != null)
                                        {
                                            // For a sub-item under a new item, modelItem.ID is
                                            // still 0 here; the link to its parent also comes from
                                            // adding it to modelItem's collection.
                                            modelSubItem.MenuMovimentacaoItemID = modelItem.ID;
                                            modelSubItem.ItemID = subItem.ItemID;
                                            modelSubItem.Pausar = subItem.Pausar;
                                            // Unlike items, sub-items keep the posted Sequencia
                                            // even when it is 0.
                                            modelSubItem.Sequencia = subItem.Sequencia;

                                            if (subItem.ID == 0)
                                            {
                                                modelItem.MenuMovimentacaoItemSub.Add(modelSubItem);
                                            }
                                        }
                                    };

                                    // A new item is attached only after its sub-items are filled,
                                    // so the whole new branch joins the menu at once.
                                    if (item.ID == 0)
                                    {
                                        entity.MenuMovimentacaoItem.Add(modelItem);
                                    }
                                }

                                sequencia++;
                            }
                        }

                        // Only the edit path saves here; the create path makes no save call of its
                        // own in this method.
                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                    result.Success = true;
                }
                catch (Exception er)
                {
                    // Exceptions become a message instead of propagating, so callers have to check
                    // Success.
                    result.Message = InnerException.Exception(er);
                }
                finally
                {
                    transaction.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Changes only the Pausar flags of stored items and sub-items. It runs without a
        /// transaction or permission check and saves with SaveChangesBasic rather than
        /// SaveChanges(usuario).
        /// </summary>
        public GenericSimpleResult AtualizarMenu(MenuMovimentacao model, Usuario usuario)
        {
            var result = new GenericSimpleResult();

            try
            {
                var entity = ObterPorId(model.ID);

                if (entity.EmpresaID != usuario.EmpresaID)
                {
                    result.Message = "Menu não encontrado";
                    return result;
                }

                foreach (var item in model.MenuMovimentacaoItem)
                {
                    // A posted item with ID 0 gets a fresh object that is never attached to the
                    // menu, so only posted entries that match stored IDs change anything.
                    MenuMovimentacaoItem modelItem = item.ID == 0 ? new MenuMovimentacaoItem() : entity.MenuMovimentacaoItem.FirstOrDefault(x => x.ID == item.ID);
                    if (modelItem != null)
                    {
                        modelItem.Pausar = item.Pausar;

                        foreach (var subItem in item.MenuMovimentacaoItemSub)
                        {
                            MenuMovimentacaoItemSub modelSubItem = item.ID == 0 ? new MenuMovimentacaoItemSub() : modelItem.MenuMovimentacaoItemSub.FirstOrDefault(x => x.ID == subItem.ID);
                            if (modelSubItem != null)
                            {
                                modelSubItem.Pausar = subItem.Pausar;
                            }

                        }
                    }
                }

                context.SaveChangesBasic();

                result.Success = true;
            }
            catch (Exception er)
            {
                result.Message = InnerException.Exception(er);
            }

            return result;
        }

        /// <summary>
        /// Soft delete: the row stays and only Status moves to Excluido, which the ObterTodos
        /// queries then filter out.
        /// </summary>
        public override void Excluir(MenuMovimentacao model, Usuario usuario)
        {
            try
            {
                model.Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;

                AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                // The audit entry stores the menu's Nome as the current value in a JSON-like
                // change list built by string concatenation.
                var auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Menu", "/Movimentacao/MenuMovimentacao", "/Movimentacao/MenuMovimentacao", model.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + model.Nome + "'}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);

                context.SaveChangesBasic();
            }
            catch (Exception er)
            {
                // Only the flattened message survives, because the original exception is not
                // passed on as the inner one.
                throw new Exception(InnerException.Exception(er));
            }
        }

        public object GetJson(List<MenuMovimentacao> objetos)
        {
            // The result is a deferred projection. Navigation properties such as Preco, Item and
            // Categoria are read only when it is enumerated, for example during serialization. A
            // missing Item or Categoria becomes an empty GUID string.
            return objetos.Select(i => new
            {
                i.ID,
                i.Status,
                GUID = i.GUID.ToString(),
                i.Ativo,
                i.Nome,
                i.Tipo,
                PrecoGUID = i.Preco.GUID.ToString(),
                itens = i.MenuMovimentacaoItem.Select(s => new
                {
                    GUID = s.GUID.ToString(),
                    s.Sequencia,
                    s.Pausar,
                    s.Nome,
                    ItemGUID = s.Item != null ? s.Item.GUID.ToString() : "",
                    CategoriaGUID = s.Categoria != null ? s.Categoria.GUID.ToString() : "",
                    subItens = s.MenuMovimentacaoItemSub.Select(ss => new
                    {
                        GUID = ss.GUID.ToString(),
                        ss.Sequencia,
                        ss.Pausar,
                        ItemGUID = ss.Item != null ? ss.Item.GUID.ToString() : "",
                    })
                })
            });
        }

        /// <summary>
        /// Returns one row per sub-item of the menu whose product is active, for sale, has Status 0
        /// and is priced in the given price list. Paused items and paused sub-items are skipped.
        /// Columns map by alias onto the ConfiguracaoDeliveryProdutoViewModel properties.
        /// </summary>
        public List<ConfiguracaoDeliveryProdutoViewModel> ObterProdutosPeloMenu(int empresaId, int precoId, long menuMovimentacaoId)
        {
            // Categoria and CategoriaID are the menu item's own name and ID, while CategoriaImagem
            // comes from the product's Categoria table. Rows are ordered only by CategoriaOrdem,
            // leaving MiSequencia and MisSequencia for the caller to sort on. A product with
            // several ItemPreco rows for the same PrecoID appears once per row.
            var query = @"SELECT
                                        I.ID,
	                                    I.GUID,
	                                    I.Nome,
                                        I.Descricao,
                                        I.ProdutoTipo,
	                                    Ip.Preco,
	                                    MI.Nome Categoria,
                                        MI.ID CategoriaID,
                                        C.Imagem CategoriaImagem,
                                        MI.GUID CategoriaGUID,
	                                    I.Imagem,
                                        I.APartirDe APartirDePreco,
                                        Mi.Sequencia MiSequencia,
										Mis.Sequencia MisSequencia 
                                    FROM
	                                    Movimentacao.MenuMovimentacaoItemSub MIS
	                                    INNER JOIN Movimentacao.MenuMovimentacaoItem MI ON MIS.MenuMovimentacaoItemID = MI.ID
	                                    INNER JOIN Movimentacao.Item I ON MIS.ItemID = I.ID
	                                    INNER JOIN Movimentacao.Categoria C ON I.CategoriaID = C.ID
	                                    INNER JOIN Movimentacao.ItemPreco IP ON I.ID = IP.ItemID
                                    WHERE  
	                                    I.EmpresaID = @empresaId 
	                                    AND MI.MenuMovimentacaoID = @menuMovimentacaoId
                                        AND MI.Pausar = 0
                                        AND MIS.Pausar = 0
                                        AND I.Ativo = 1 
                                        AND I.DisponivelParaVenda = 1
                                        AND I.Status = 0
	                                    AND IP.PrecoID = @precoId			
										ORDER BY 
										MI.CategoriaOrdem ";

            // The three values go in as SqlParameter objects whose names match the @ placeholders
            // in the query.
            return context.Database.SqlQuery<ConfiguracaoDeliveryProdutoViewModel>(query,
                new SqlParameter("@empresaId", empresaId),
                new SqlParameter("@menuMovimentacaoId", menuMovimentacaoId),
                new SqlParameter("@precoId", precoId)).ToList();
        }

    }
}
