/*
 * Gives ChequeHistorico entities the generic repository operations, with no extra members of its
 * own.
 */
using Models;
using Models.Financeiro;

namespace Repository.Financeiro
{
	public class ChequeHistoricoRepository : GenericRepository<ChequeHistorico> {
		public ChequeHistoricoRepository(EntitiesContext context) : base(context)
		{
		}

	}
}
