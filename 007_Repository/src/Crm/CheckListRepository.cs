/*
 * Saves a CheckList and its items inside a transaction after checking the user's permission group
 * against "/CRM/CheckList/Novo" for ID 0 or "/CRM/CheckList/Editar" otherwise. A new list goes
 * through the inherited Novo. An edit updates the name and syncs the stored items with the
 * incoming ones: it deletes absent IDs, updates matching IDs and adds those with ID 0, then saves
 * once before the commit.
 */
using Repository.Seguranca;
using Models;
using Models.Crm;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Repository.Crm
{
    public class CheckListRepository : GenericRepository<CheckList>
    {
        public CheckListRepository(EntitiesContext context)
            : base(context: context) {}

        public void Salvar(CheckList checkList, Usuario usuario)
        {
            using (var transacao = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    if (checkList.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/CheckList/Novo", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        Novo(checkList, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/CheckList/Editar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        var entity = ObterPorId(checkList.ID);
                        entity.Nome = checkList.Nome;
                        // Walking backwards keeps the indices of unvisited items valid if the
                        // removal also drops the item from entity.CheckListItem.
                        for (var i = entity.CheckListItem.Count - 1; i >= 0; i--)
                        {
                            if (checkList.CheckListItem.All(x => x.ID != entity.CheckListItem.ElementAt(i).ID))
                            {
                                context.CheckListItem.Remove(entity.CheckListItem.ElementAt(i));
                            }
                        }
                    foreach(var item in checkList.CheckListItem) {
                        // ID 0 marks a new item, which is added to the entity's collection; any
                        // other ID updates the stored item with that ID.
                        var model = item.ID == 0 ? new CheckListItem() : entity.CheckListItem.FirstOrDefault(x => x.ID == item.ID);
                            model.CheckListID = item.CheckListID;
                            model.Nome = item.Nome;
                            if (item.ID == 0)
                            {
                                entity.CheckListItem.Add(model);
                            }
                    }
                        context.SaveChanges(usuario);
                    }
                    transacao.Commit();
                }
                catch (Exception)
                {
                    transacao.Dispose();
                    throw;
                }
            }
        }
    }
}
