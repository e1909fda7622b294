using Models;
using Models.Movimentacao;

namespace Repository.Movimentacao
{
    /// <summary>
    /// The inherited repository operations over RegraPromocao, handed out by UnitOfWork.
    /// </summary>
    public class RegraPromocaoRepository : GenericRepository<RegraPromocao>
    {
        public RegraPromocaoRepository(EntitiesContext context) : base(context) { }
    }
}
