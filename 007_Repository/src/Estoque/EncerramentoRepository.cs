/*
 * Defines a repository for Encerramento with no members of its own; its constructor just passes
 * the EntitiesContext to GenericRepository.
 */
using Models;
using Models.Estoque;

namespace Repository.Estoque
{
    public class EncerramentoRepository : GenericRepository<Encerramento>
    {
        public EncerramentoRepository(EntitiesContext context) : base(context)
        {
        }
    }
}
