/*
 * Maintains Help entries together with their three child lists: HelpCampo, HelpLink and
 * HelpNoticia. GetLista reads active entries through its own context. Salvar checks the title,
 * then either inserts a new entry with all its children stamped, or updates the stored entry and
 * brings each child list in line with the submitted one. All parent and child changes are
 * committed by one SaveChangesBasic call, and any exception becomes the result message.
 */
using Infra.Resource;
using Models;
using Models.Gerencia;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Repository.Gerencia
{
    public class HelpRepository : GenericRepository<Models.Gerencia.Help>
    {
        public HelpRepository(EntitiesContext context) : base(context)
        {
        }

        public List<Models.Gerencia.Help> GetLista()
        {
            try
            {
                // Uses a separate context built from the "EntitiesContext" connection string and
                // applies no ordering; any exception yields an empty list.
                return new EntitiesContext(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString).Help.Where(w => w.Ativo).ToList();
            }
            catch { return new List<Models.Gerencia.Help>(); }
        }

        public GenericSimpleResult Salvar(Models.Gerencia.Help model, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            try
            {
                // Titulo is the only required field; a missing title returns before anything is
                // added or saved.
                if (string.IsNullOrEmpty(model.Titulo)) { result.Message = "Campo Título Obrigatório"; return result; }

                if (model.ID == 0)
                {
                    model.Inclusao = DateTime.Now;
                    model.Edicao = DateTime.Now;
                    model.GUID = Guid.NewGuid();

                    model.EmpresaID = usuario.EmpresaID;

                    // New children get their stamps and GUIDs here and are inserted along with the
                    // parent through its navigation collections when the parent is added.
                    foreach (var item in model.HelpCampo)
                    {
                        item.Inclusao = DateTime.Now;
                        item.Edicao = DateTime.Now;
                        item.GUID = Guid.NewGuid();
                    }
                    foreach (var item in model.HelpLink)
                    {
                        item.Inclusao = DateTime.Now;
                        item.Edicao = DateTime.Now;
                        item.GUID = Guid.NewGuid();
                    }
                    foreach (var item in model.HelpNoticia)
                    {
                        item.Inclusao = DateTime.Now;
                        item.Edicao = DateTime.Now;
                        item.GUID = Guid.NewGuid();
                    }
                    context.Help.Add(model);
                }
                else
                {
                    // The model's values are copied onto the loaded entity, so Inclusao, GUID and
                    // EmpresaID stay as stored.
                    var entity = ObterPorId(model.ID);

                    entity.Edicao = DateTime.Now;
                    entity.Ativo = model.Ativo;
                    entity.Titulo = model.Titulo;
                    entity.Descricao = model.Descricao;
                    entity.Link = model.Link;
                    entity.Video = model.Video;
                    entity.Codigo = model.Codigo;

                    # region HelpCampo

                    //exclusão
                    for (int i = entity.HelpCampo.Count - 1; i >= 0; i--)
                        if (!model.HelpCampo.Any(x => x.ID == entity.HelpCampo.ElementAt(i).ID))
                            context.HelpCampo.Remove(entity.HelpCampo.ElementAt(i));

                    //adição/atualização
                    foreach (var item in model.HelpCampo)
                    {
                        // The loop above already removed each stored child whose ID is absent from
                        // the model, walking backwards so that removals do not shift indices still
                        // to be visited. Here an ID of 0 creates a child, and any other ID looks
                        // up the stored one. Example: stored IDs 4 and 7, submitted 7 and 0, gives
                        // 4 removed, 7 updated and one new child added.
                        var itemEdit = item.ID == 0 ? new HelpCampo() : entity.HelpCampo.FirstOrDefault(x => x.ID == item.ID);

                        // itemEdit is null when a submitted ID does not belong to this entry; such
                        // items are skipped silently.
                        if (itemEdit != null)
                        {
                            // model.ID equals the entity's ID here, so both new and existing
                            // children point at this entry.
                            itemEdit.HelpID = model.ID;
                            itemEdit.Edicao = DateTime.Now;

                            itemEdit.Titulo = item.Titulo;
                            itemEdit.Campo = item.Campo;
                            itemEdit.Link = item.Link;
                            itemEdit.Ativo = item.Ativo;

                            // Only new children get creation stamps and a GUID and are attached to
                            // the collection; existing ones are already tracked and just updated.
                            if (item.ID == 0)
                            {
                                itemEdit.Inclusao = DateTime.Now;
                                itemEdit.GUID = Guid.NewGuid();
                                entity.HelpCampo.Add(itemEdit);
                            }
                        }
                    }

                    # endregion

                    # region HelpLink

                    //exclusão
                    for (int i = entity.HelpLink.Count - 1; i >= 0; i--)
                        if (!model.HelpLink.Any(x => x.ID == entity.HelpLink.ElementAt(i).ID))
                            context.HelpLink.Remove(entity.HelpLink.ElementAt(i));

                    //adição/atualização
                    foreach (var item in model.HelpLink)
                    {
                        // HelpLink follows the same sync rules but copies only Titulo and Link.
                        var itemEdit = item.ID == 0 ? new HelpLink() : entity.HelpLink.FirstOrDefault(x => x.ID == item.ID);

                        if (itemEdit != null)
                        {
                            itemEdit.HelpID = model.ID;
                            itemEdit.Edicao = DateTime.Now;

                            itemEdit.Titulo = item.Titulo;
                            itemEdit.Link = item.Link;

                            if (item.ID == 0)
                            {
                                itemEdit.Inclusao = DateTime.Now;
                                itemEdit.GUID = Guid.NewGuid();
                                entity.HelpLink.Add(itemEdit);
                            }
                        }
                    }

                    # endregion

                    # region HelpNoticia

                    //exclusão
                    for (int i = entity.HelpNoticia.Count - 1; i >= 0; i--)
                        if (!model.HelpNoticia.Any(x => x.ID == entity.HelpNoticia.ElementAt(i).ID))
                            context.HelpNoticia.Remove(entity.HelpNoticia.ElementAt(i));

                    //adição/atualização
                    foreach (var item in model.HelpNoticia)
                    {
                        // HelpNoticia also copies only Titulo and Link, with the same removal,
                        // update and add rules.
                        var itemEdit = item.ID == 0 ? new HelpNoticia() : entity.HelpNoticia.FirstOrDefault(x => x.ID == item.ID);

                        if (itemEdit != null)
                        {
                            itemEdit.HelpID = model.ID;
                            itemEdit.Edicao = DateTime.Now;

                            itemEdit.Titulo = item.Titulo;
                            itemEdit.Link = item.Link;

                            if (item.ID == 0)
                            {
                                itemEdit.Inclusao = DateTime.Now;
                                itemEdit.GUID = Guid.NewGuid();
                                entity.HelpNoticia.Add(itemEdit);
                            }
                        }
                    }

                    #endregion
                }

                // One save commits the parent edits, child removals and child additions together.
                context.SaveChangesBasic();
                result.Success = true;
            }
            catch (Exception ex) { result.Message = Infra.Resource.InnerException.Exception(ex, true); }
            return result;
        }
    }
}
