/*
 * Gives task attachments the generic repository operations on the shared context and adds nothing
 * of its own.
 */
using Models;
using Models.Crm;

namespace Repository.Crm
{
    public class TarefaAnexoRepository : GenericRepository<TarefaAnexo>
    {
        public TarefaAnexoRepository(EntitiesContext context) : base(context)
        {
        }
    }
}
