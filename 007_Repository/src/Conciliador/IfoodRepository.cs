using Models;

namespace Repository.Conciliador
{
    /// <summary>
    /// Entry point of the iFood reconciliation data for UnitOfWork; it holds the unit's context.
    /// </summary>
    public class IfoodRepository
    {
        protected readonly EntitiesContext context;

        public IfoodRepository(EntitiesContext context)
        {
            this.context = context;
        }
    }
}
