/*
 * Data-access repository for LicencaModulo, using the generic base operations.
 */
namespace Repository.Gerencia
{
    public class LicencaModuloRepository : GenericRepository<Models.Gerencia.LicencaModulo>
    {
        public LicencaModuloRepository(Models.EntitiesContext context) : base(context) {}
    }
}
