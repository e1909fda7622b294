using Models;
using Models.Pdv;

namespace Repository.Pdv
{
    /// <summary>
    /// The inherited repository operations over Instalacao, handed out by UnitOfWork.
    /// </summary>
    public class InstalacaoRepository : GenericRepository<Instalacao>
    {
        public InstalacaoRepository(EntitiesContext context) : base(context) { }
    }
}
