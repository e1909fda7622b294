/*
 * Exposes task comments through GenericRepository unchanged, bound to the context passed to the
 * constructor.
 */
using Models;
using Models.Crm;

namespace Repository.Crm
{
    public class TarefaComentarioRepository : GenericRepository<TarefaComentario>
    {
        public TarefaComentarioRepository(EntitiesContext context) : base(context)
        {
        }

        
    }
}
