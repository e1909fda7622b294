/*
 * Registers the generic repository for contract models, bound to the shared entity context.
 */
using Models;
using Models.Contratos;

namespace Repository.Financeiro
{
    public class ContratoModelosRepository : GenericRepository<ContratoModelos>
    {
        public ContratoModelosRepository(EntitiesContext context) : base(context)
        {
        }
    }
}
