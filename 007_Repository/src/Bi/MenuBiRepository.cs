/*
 * Reads and saves BI menus and the users they are shared with, always limited to the current
 * user's company. ObterGuid finds menus the user owns or that are shared with the user through
 * MenuBiUsuario rows, while GetPorUsuario, Salvar and SalvarUsuarios work only on menus the user
 * owns. Both save methods run inside a database transaction and treat the incoming list as the
 * full desired set: they delete what it lacks, insert rows with ID 0 and update matches. Any
 * failure disposes the uncommitted transaction and is rethrown as a new Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Resource;
using Models;
using Models.Bi;
using Models.Seguranca;
using Repository.Seguranca;
using ViewModels.Bi;

namespace Repository.Bi
{
    public class MenuBiRepository : GenericRepository<MenuBi>
    {
        public MenuBiRepository(EntitiesContext context) : base(context)
        {

        }
        public MenuBi ObterGuid(string guid, Usuario usuario)
        {
            // Guid.Parse throws on a null or malformed string, so callers get an exception rather
            // than a null menu.
            Guid id = Guid.Parse(guid);
            return context.MenuBi.FirstOrDefault(x => x.EmpresaID == usuario.EmpresaID && (x.UsuarioID == usuario.Id || x.MenuBiUsuario.Any(a => a.UsuarioID == usuario.Id)) && x.GUID == id);
        }
        public List<MenuBi> GetPorUsuario(Usuario usuario)
        {
            // Returns owned menus only. Menus merely shared with the user are left out, so Salvar
            // can neither update nor delete them.
            return context.MenuBi.Where(x => x.EmpresaID == usuario.EmpresaID && x.UsuarioID == usuario.Id).ToList();
        }
        public void Salvar(List<MenuBi> menus, Usuario usuario)
        {
            using (var dbContexTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    var repositorioAutorizacoes = new AutorizacaoRepository(context);
                    // The user's permission group is checked against this path before any change
                    // is made.
                    if (!repositorioAutorizacoes.Autorizar(usuario.GrupoPermissaoID, "/Bi/Configuracao/Visualizar"))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }
                    var menusAtuais = GetPorUsuario(usuario);
                    // Deletes each owned menu whose ID is absent from the incoming list, so an
                    // empty list deletes all of the user's menus.
                    for (int i = (menusAtuais.Count - 1); i >= 0; i--)
                    {
                        if (menus.All(x => x.ID != menusAtuais.ElementAt(i).ID))
                        {
                            context.MenuBi.Remove(menusAtuais.ElementAt(i));
                        }
                    }
                    // Altera os registros
                    foreach(var item in menus)
                    {
                        if(item.ID == 0)
                        {
                            // New menus get the caller's company and owner, whatever the incoming
                            // values were.
                            item.EmpresaID = usuario.EmpresaID;
                            item.UsuarioID = usuario.Id;
                            Novo(item, usuario);
                            continue;
                        }
                        // Existing IDs are matched only against the user's own menus, so an
                        // incoming ID that belongs to another user is skipped without error.
                        var entity = menusAtuais.FirstOrDefault(x => x.ID == item.ID);
                        if(entity != null)
                        {
                            entity.ModuloID = item.ModuloID;
                            entity.Titulo = item.Titulo;
                            context.SaveChanges(usuario);
                        }
                    }
                    // This final save covers the removals and whatever the loop left pending, and
                    // it runs before the commit.
                    context.SaveChanges(usuario);
                    dbContexTransaction.Commit();
                }
                catch (Exception ex)
                {
                    dbContexTransaction.Dispose();
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
            }
        }
        public void SalvarUsuarios(MenuBi menu, Usuario usuario)
        {
            using (var dbContexTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Only the owner may change who a menu is shared with. The lookup is by GUID
                    // within the owner's company.
                    var entity = context.MenuBi.FirstOrDefault(f => f.GUID == menu.GUID && f.EmpresaID == usuario.EmpresaID && f.UsuarioID == usuario.Id);
                    if (entity == null)
                    {
                        throw new Exception("Registro não encontrado");
                    }

                    // Removes share rows missing from the incoming list, walking from the end so
                    // the indexes still to visit stay valid if a removal shrinks the collection.
                    for (int i = (entity.MenuBiUsuario.Count - 1); i >= 0; i--)
                    {
                        if (menu.MenuBiUsuario.All(x => x.ID != entity.MenuBiUsuario.ElementAt(i).ID))
                        {
                            context.MenuBiUsuario.Remove(entity.MenuBiUsuario.ElementAt(i));
                        }
                    }

                    foreach (var item in menu.MenuBiUsuario)
                    {
                        // ID 0 means a new share row. A non-zero ID not found among this menu's
                        // rows gives null and is skipped.
                        var menuUsuario = item.ID == 0 ? new MenuBiUsuario() : entity.MenuBiUsuario.FirstOrDefault(x => x.ID == item.ID);
                        if (menuUsuario != null)
                        {
                            // MenuBiID is forced to the stored menu, so an incoming row cannot
                            // point at another menu.
                            menuUsuario.MenuBiID = entity.ID;
                            menuUsuario.UsuarioID = item.UsuarioID;
                            if(item.ID == 0)
                            {
                                entity.MenuBiUsuario.Add(menuUsuario);
                            }
                        }
                    }
                    context.SaveChanges(usuario);

                    dbContexTransaction.Commit();
                }
                catch (Exception ex)
                {
                    dbContexTransaction.Dispose();
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
            }
        }
        public List<MenuBiUsuario> GetMenusPorUsuario(Usuario usuario)
        {
            // Returns the share rows that name this user as recipient, limited to menus of the
            // user's company.
            return context.MenuBiUsuario.Where(w => w.MenuBi.EmpresaID == usuario.EmpresaID && w.UsuarioID == usuario.Id).ToList();
        }
    }
}
