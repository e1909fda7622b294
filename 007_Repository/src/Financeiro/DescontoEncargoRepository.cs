using Models;
using Models.Financeiro;

namespace Repository.Financeiro
{
    /// <summary>
    /// Discount and charge rules (DescontoEncargo) use only the generic repository operations.
    /// </summary>
    public class DescontoEncargoRepository : GenericRepository<DescontoEncargo>
    {
        public DescontoEncargoRepository(EntitiesContext context) : base(context) { }
    }
}
