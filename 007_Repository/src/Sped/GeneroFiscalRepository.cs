/*
 * Gives GeneroFiscal entities the inherited generic repository operations and adds no queries.
 */
using Models.Sped;

namespace Repository.Sped
{
    public class GeneroFiscalRepository : GenericRepository<GeneroFiscal>
    {
        public GeneroFiscalRepository(Models.EntitiesContext context) : base (context)
        {
        }
    }
}
