/*
 * Repository for LicencaTipo that adds nothing beyond the inherited GenericRepository operations.
 */
using Models;
using Models.Gerencia;

namespace Repository.Gerencia
{
    public class LicencaTipoRepository : GenericRepository<LicencaTipo>
    {
        public LicencaTipoRepository(EntitiesContext context) : base(context)
        {                   
        }        
    }
}
