using Models;
using Models.Configuracao;

namespace Repository.Configuracao
{
    /// <summary>
    /// The inherited repository operations over Integracao, handed out by UnitOfWork.
    /// </summary>
    public class IntegracaoRepository : GenericRepository<Integracao>
    {
        public IntegracaoRepository(EntitiesContext context) : base(context) { }
    }
}
