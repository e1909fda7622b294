using Models;
using Models.Movimentacao;

namespace Repository.Movimentacao
{
    /// <summary>
    /// The inherited repository operations over ItemEstoque, handed out by UnitOfWork.
    /// </summary>
    public class ItemEstoqueRepository : GenericRepository<ItemEstoque>
    {
        public ItemEstoqueRepository(EntitiesContext context) : base(context) { }
    }
}
