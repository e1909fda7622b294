/*
 * Binds GenericRepository to JornadaTrabalhoItem entities over the passed context and adds no
 * members of its own.
 */
using ViewModels.Ponto;
using Models.Ponto;

namespace Repository.Ponto
{
    public class JornadaTrabalhoItemRepository : GenericRepository<JornadaTrabalhoItem>
    {
        public JornadaTrabalhoItemRepository(Models.EntitiesContext context) : base(context)
        {

        }
    }
}
