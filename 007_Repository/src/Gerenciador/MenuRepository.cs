/*
 * Builds the menu list for a semicolon-separated set of module codes. It first reads a cached list
 * through CachingService when the "caching" setting is present, and otherwise queries Menu in the
 * Gerenciador database.
 */
using Models;
using Models.Bancos.Gerenciador;
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Information;
using System.Configuration;
using Infra.Resource;
using StackExchange.Redis;
using Integration.Caching;

namespace Repository.Gerenciador
{
    public class MenuRepository : GenericRepository<Menu>
    {
        public MenuRepository(Models.EntitiesContext context)
            : base(context) { }

        public List<Menu> GetMenu(string modulos)
        {
            string caching = AppSettings.SettingString("caching");
            if (!string.IsNullOrEmpty(caching))
            {
                CachingService cartao = new CachingService(caching, -1);
                string key = "Menus";
                List<Menu> menus = cartao.JsonGet<List<Menu>>(key);
                // A non-empty cached list under the fixed key "Menus" is returned as is, whatever
                // modulos holds. An empty or absent entry falls through to the database.
                if ((menus != null) && menus.Any())
                {
                    return menus;
                }

            }
            var connectionString = Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador");
            var contextoEstoque = new EntitiesGerenciadorContext(connectionString);
            // Example: "2;1;" splits into "2", "1" and a trailing "", which are ordered to "",
            // "1", "2". The empty piece is skipped, and the others are matched as "1;" and "2;"
            // against Menu.Modulos, so a menu listing both codes is added once per match.
            var listaMenu = modulos.Split(';').OrderBy(x => x);
            var retorno = new List<Menu>();
            foreach (var item in listaMenu)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    var menu = item + ";";
                    retorno.AddRange(contextoEstoque.Menu.Where(x => x.Modulos.Contains(menu)));
                }
            }

            // This is a substring test on the raw argument. When it holds, the menu with ID 1413
            // gets its Url replaced in the returned list, and the change is not saved here.
            if (modulos.Contains("4;"))
            {
                var menu_formapagamento = retorno.FirstOrDefault(f => f.ID == 1413);
                if (menu_formapagamento != null)
                {
                    menu_formapagamento.Url = "Financeiro/FormaPagamento";
                }
            }

            return retorno.OrderBy(o => o.Nome).ToList();
        }
    }
}
