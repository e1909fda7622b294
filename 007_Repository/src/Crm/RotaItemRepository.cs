/*
 * Generic repository for RotaItem that adds nothing beyond the base class constructor.
 */
using Models;
using Models.Crm;

namespace Repository.Crm
{
    public class RotaItemRepository : GenericRepository<RotaItem>
    {
        public RotaItemRepository(EntitiesContext context) : base(context) { }
    }
}
