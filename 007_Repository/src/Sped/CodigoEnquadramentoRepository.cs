/*
 * Gives CodigoEnquadramento entities only the inherited generic repository operations, with no
 * queries of its own.
 */
namespace Repository.Sped
{
    using Models;
    using Models.Sped;

    public class CodigoEnquadramentoRepository : GenericRepository<CodigoEnquadramento>
    {
        public CodigoEnquadramentoRepository(EntitiesContext context) : base(context)
        {
        }
    }
}
