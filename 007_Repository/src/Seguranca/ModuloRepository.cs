/*
 * Data access for Modulo entities through the shared GenericRepository, bound to an
 * EntitiesContext, plus a projection of modules into flat anonymous objects carrying only selected
 * fields.
 */
using Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Data.Entity.SqlServer;
using Models.dbo;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using System.Security.Claims;
using ViewModels.Componente;

namespace Repository.Seguranca
{
    public class ModuloRepository : GenericRepository<Models.Seguranca.Modulo>
    {
        #region Construtores

        public ModuloRepository(EntitiesContext context) : base(context) { }

        #endregion

        public object GetJson(List<Models.Seguranca.Modulo> objetos)
        {
            // The projection is lazy and enumerates the list only when the result is iterated or
            // serialized.
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.Nome,
                i.Ativo,
                i.Codigo,
                i.Cor,
                i.Icone,
                i.Ordem
            });
        }

    }
}
