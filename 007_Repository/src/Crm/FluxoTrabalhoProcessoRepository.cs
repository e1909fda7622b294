/*
 * Repository for FluxoTrabalhoProcesso rows; it only passes the shared EntitiesContext to
 * GenericRepository.
 */
using Repository.Seguranca;
using Models;
using Models.Crm;
using Models.Seguranca;
using ViewModels;

namespace Repository.Crm
{
    public class FluxoTrabalhoProcessoRepository : GenericRepository<FluxoTrabalhoProcesso>
    {
        public FluxoTrabalhoProcessoRepository(EntitiesContext context)
            : base(context: context)
        {
        }
    }
}
