/*
 * Creates or renames a BI dashboard tab for a user. A new tab (ID 0) is attached to the dashboard
 * of the menu named by a GUID, and that dashboard is created first if the menu has none. An
 * existing tab is only renamed, and only after checking that its dashboard's menu is in the user's
 * company and is owned by or shared with the user. Every error, including a malformed GUID, leaves
 * as a new Exception whose message comes from InnerException.Exception.
 */
using System;
using System.Linq;
using Infra.Resource;
using Models;
using Models.Bi;
using Models.Seguranca;
using Repository.Seguranca;
using ViewModels.Bi;

namespace Repository.Bi
{
    public class DashboardTabRepository : GenericRepository<DashboardTab>
    {
        public DashboardTabRepository(EntitiesContext context) : base(context)
        {
        }

        public void Salvar(DashboardTab tab, string menuGuid, Usuario usuario)
        {
            try
            {
                if (tab.ID == 0)
                {
                    // ObterGuid returns null both when the menu is missing and when it is outside
                    // the user's company or neither owned by nor shared with the user, so both
                    // cases end as "Menu não encontrado".
                    var menuBi = new MenuBiRepository(context).ObterGuid(menuGuid, usuario);
                    if (menuBi == null)
                    {
                        throw new Exception("Menu não encontrado");
                    }
                    // A new tab with no title takes the menu's title.
                    if (String.IsNullOrEmpty(tab.Titulo))
                    {
                        tab.Titulo = menuBi.Titulo;
                    }
                    var dashboardRepo = new DashboardRepository(context);
                    var dashboard = dashboardRepo.GetPorMenu(menuBi.ID, usuario);
                    if(dashboard == null)
                    {
                        // Cria e referencia o dashboard ao menu
                        dashboard = new Dashboard();
                        dashboard.MenuBiID = menuBi.ID;
                        context.Dashboard.Add(dashboard);
                        // Saving here gives the new dashboard its database ID before the tab's
                        // DashboardID is set from it.
                        context.SaveChanges();
                    }
                    // Cria uma nova tab e referencia no dashboard criado/obtido
                    tab.DashboardID = dashboard.ID;
                    // Salva os dados criados
                    Novo(tab, usuario);
                }
                else
                {
                    var tabEntity = ObterPorId(tab.ID);
                    if (tabEntity == null)
                    {
                        throw new Exception("Tab não encontrada");
                    }
                    var dashboardID = tabEntity.DashboardID;
                    var menuBiID = context.Dashboard.Where(d => d.ID == dashboardID).Select(d => d.MenuBiID).FirstOrDefault();
                    // Applies the same company and owner-or-shared rule as
                    // MenuBiRepository.ObterGuid. A tab the user may not see gets the same message
                    // as a missing one.
                    var menuPermitido = context.MenuBi.Any(x => x.ID == menuBiID && x.EmpresaID == usuario.EmpresaID && (x.UsuarioID == usuario.Id || x.MenuBiUsuario.Any(a => a.UsuarioID == usuario.Id)));
                    if (!menuPermitido)
                    {
                        throw new Exception("Tab não encontrada");
                    }
                    // Only the title is taken from the incoming tab, and its DashboardID is
                    // ignored on update.
                    tabEntity.Titulo = tab.Titulo;
                    context.SaveChanges(usuario);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }
        }
    }
}
