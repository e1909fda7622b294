/*
 * Gives inherited generic data access to question option rows (PerguntaItem), adding nothing of
 * its own.
 */
using Models;
using Models.Crm;

namespace Repository.Crm
{
    public class PerguntaItemRepository : GenericRepository<PerguntaItem>
    {
        public PerguntaItemRepository(EntitiesContext context) : base(context)
        {
        }

    }
}
