/*
 * Finds an NBS entity by exact code, returning the first match or null, besides the inherited
 * generic repository operations.
 */
using Models.Sped;
using System.Linq;

namespace Repository.Sped
{
    public class NBSRepository : GenericRepository<NBS>
    {
        public NBSRepository(Models.EntitiesContext context) : base(context)
        {
        }

        public NBS ObterPorCodigo(string codigo)
        {
            return context.NBS.FirstOrDefault(x => x.Codigo == codigo);
        }
    }
}
