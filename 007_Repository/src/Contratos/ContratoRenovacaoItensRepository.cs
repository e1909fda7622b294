/*
 * Provides generic repository access to contract renewal item records over a shared entities
 * context.
 */
namespace Repository.Contratos
{
    public class ContratoRenovacaoItensRepository : GenericRepository<Models.Contratos.ContratosRenovacaoItens>
    {
        public ContratoRenovacaoItensRepository(Models.EntitiesContext context) : base(context)
        {

        }
    }
}
