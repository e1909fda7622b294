/*
 * Defines a repository for FechamentoItem with no members of its own; its constructor just passes
 * the EntitiesContext to GenericRepository.
 */
using Models;
using Models.Estoque;

namespace Repository.Estoque
{
    public class FechamentoItemRepository : GenericRepository<FechamentoItem>
    {
        public FechamentoItemRepository(EntitiesContext context) : base(context)
        {
        }
    }
}
