/*
 * Gives data access for TransferenciaEstoqueItem entities, adding no members beyond those
 * inherited from GenericRepository.
 */
using Models;
using Models.Estoque;

namespace Repository.Estoque
{
    public class TransferenciaEstoqueRepositoryItem : GenericRepository<TransferenciaEstoqueItem>
    {
        public TransferenciaEstoqueRepositoryItem(EntitiesContext context)
            : base(context)
        {

        }
    }
}
