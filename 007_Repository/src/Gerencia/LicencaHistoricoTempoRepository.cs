/*
 * Data-access repository for LicencaHistoricoTempo with only the generic base operations.
 */
namespace Repository.Gerencia
{
    public class LicencaHistoricoTempoRepository : GenericRepository<Models.Gerencia.LicencaHistoricoTempo>
    {
        public LicencaHistoricoTempoRepository(Models.EntitiesContext context) : base(context) {}
    }
}
