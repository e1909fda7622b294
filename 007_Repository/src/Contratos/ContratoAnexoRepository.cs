/*
 * Gives data access to contract attachment records through inherited generic repository operations
 * alone.
 */
using System.Data.Entity;

namespace Repository.Contratos
{
    public class ContratoAnexoRepository : GenericRepository<Models.Contratos.ContratoAnexo>
    {
        public ContratoAnexoRepository(Models.EntitiesContext context) : base(context)
        {

        }
    }
}
