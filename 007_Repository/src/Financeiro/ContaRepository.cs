using Models;
using Models.Financeiro;

namespace Repository.Financeiro
{
    public class ContaRepository : GenericRepository<Conta>
    {
        public ContaRepository(EntitiesContext context) : base(context) { }
    }
}
