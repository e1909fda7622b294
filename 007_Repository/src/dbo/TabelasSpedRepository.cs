/*
 * Repository for TabelasSped that adds nothing to the generic repository.
 */
using Models;
using Models.dbo;

namespace Repository.dbo
{
    public class TabelasSpedRepository : GenericRepository<TabelasSped>
    {
        public TabelasSpedRepository(EntitiesContext context) : base(context) { }
    }
}
