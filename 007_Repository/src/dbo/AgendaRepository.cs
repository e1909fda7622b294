using Models;
using Models.dbo;

namespace Repository.dbo
{
    /// <summary>
    /// The inherited repository operations over Agenda, handed out by UnitOfWork.
    /// </summary>
    public class AgendaRepository : GenericRepository<Agenda>
    {
        public AgendaRepository(EntitiesContext context) : base(context) { }
    }
}
