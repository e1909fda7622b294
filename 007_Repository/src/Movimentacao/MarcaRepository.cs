using Models;
using Models.Movimentacao;

namespace Repository.Movimentacao
{
    /// <summary>
    /// The inherited repository operations over Marca, handed out by UnitOfWork.
    /// </summary>
    public class MarcaRepository : GenericRepository<Marca>
    {
        public MarcaRepository(EntitiesContext context) : base(context) { }
    }
}
