/*
 * Generic repository for ProcessoQuestionario that adds no members beyond the base class.
 */
using Models;
using Models.Crm;

namespace Repository.Crm
{
    public class ProcessoQuestionarioRepository : GenericRepository<ProcessoQuestionario>
    {
        public ProcessoQuestionarioRepository(EntitiesContext context) : base(context) { }
    }
}
