/*
 * Repository for EstabelecimentoContato rows with only the generic repository's behavior.
 */
using Models;
using Models.dbo;

namespace Repository.dbo
{
    public class EstabelecimentoContatoRepository : GenericRepository<EstabelecimentoContato>
    {
        public EstabelecimentoContatoRepository(EntitiesContext context)
           : base(context)
        {

        }
    }
}
