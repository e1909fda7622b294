using Models;
using Models.Fiscal;

namespace Repository.Fiscal
{
    /// <summary>
    /// The inherited repository operations over OperacaoUsuario, handed out by UnitOfWork.
    /// </summary>
    public class OperacaoUsuarioRepository : GenericRepository<OperacaoUsuario>
    {
        public OperacaoUsuarioRepository(EntitiesContext context) : base(context) { }
    }
}
