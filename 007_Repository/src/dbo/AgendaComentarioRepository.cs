/*
 * Exposes AgendaComentario entities through the generic repository base, bound to the supplied
 * EntitiesContext.
 */
using Models;
using Models.dbo;

namespace Repository.dbo
{
    public class AgendaComentarioRepository : GenericRepository<AgendaComentario>
    {
        public AgendaComentarioRepository(EntitiesContext context)
            : base(context)
        {

        }
    }
}
