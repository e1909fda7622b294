/*
 * Gives data access to contract instalment records through the inherited generic repository
 * operations alone, over the shared context.
 */
using System.Data.Entity;
using Models;
using Models.Financeiro;

namespace Repository.Contratos
{
    public class ContratoFinanceiroParcelaRepository : GenericRepository<Models.Contratos.ContratoFinanceiroParcela>
    {
        public ContratoFinanceiroParcelaRepository(EntitiesContext context) : base(context)
        {

        }
    }
}
