using Models;
using Models.Movimentacao;

namespace Repository.Movimentacao
{
    /// <summary>
    /// The inherited repository operations over AcompanhamentoProducao, handed out by UnitOfWork.
    /// </summary>
    public class AcompanhamentoProducaoRepository : GenericRepository<AcompanhamentoProducao>
    {
        public AcompanhamentoProducaoRepository(EntitiesContext context) : base(context) { }
    }
}
