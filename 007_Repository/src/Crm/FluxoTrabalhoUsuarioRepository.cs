/*
 * Gives inherited generic data access to workflow member rows (FluxoTrabalhoUsuario) on a given
 * context, adding no members of its own.
 */
using Models;
using Models.Crm;
using Models.Seguranca;
using Repository.Seguranca;
using System.Data.Entity;
using ViewModels.Componente;

namespace Repository.Crm
{
    public class FluxoTrabalhoUsuarioRepository : GenericRepository<FluxoTrabalhoUsuario>
    {
        public FluxoTrabalhoUsuarioRepository(EntitiesContext context) : base(context)
        {
        }
    }
}
