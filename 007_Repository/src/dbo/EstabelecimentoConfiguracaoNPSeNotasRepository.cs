/*
 * Repository for EstabelecimentoConfiguracaoNFSeNotas rows with only the behavior of the generic
 * repository built on the given context.
 */
using Models;
using Models.dbo;

namespace Repository.dbo
{
    public class EstabelecimentoConfiguracaoNPSeNotasRepository : GenericRepository<EstabelecimentoConfiguracaoNFSeNotas>
    {
        public EstabelecimentoConfiguracaoNPSeNotasRepository(EntitiesContext context)
           : base(context)
        {

        }
    }
}
