using Models;
using Models.Movimentacao;

namespace Repository.Movimentacao
{
    public partial class CaixaRepository : GenericRepository<Caixa>
    {
        /// <summary>
        /// The name CaixaRepository.OperacaoPainel gives to the repository's context.
        /// </summary>
        private EntitiesContext db => context;
    }
}
