/*
 * Repository for EstabelecimentoEmail rows with only the generic repository's behavior.
 */
using Models;
using Models.dbo;

namespace Repository.dbo
{
    public class EstabelecimentoEmailRepository : GenericRepository<EstabelecimentoEmail>
    {
        public EstabelecimentoEmailRepository(EntitiesContext context)
           : base(context)
        {

        }
    }
}
