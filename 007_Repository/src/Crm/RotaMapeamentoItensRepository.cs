/*
 * Generic repository for RotaMapeamentoItens; it only passes the context to the base class.
 */
using Models;
using Models.Crm;

namespace Repository.Crm
{
    public class RotaMapeamentoItensRepository : GenericRepository<RotaMapeamentoItens>
    {
        public RotaMapeamentoItensRepository(EntitiesContext context) : base(context) { }
    }
}
