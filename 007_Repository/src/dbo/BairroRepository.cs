using Models;
using Models.dbo;

namespace Repository.dbo
{
    /// <summary>
    /// The inherited repository operations over Bairro, handed out by UnitOfWork.
    /// </summary>
    public class BairroRepository : GenericRepository<Bairro>
    {
        public BairroRepository(EntitiesContext context) : base(context) { }
    }
}
