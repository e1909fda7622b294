/*
 * Gives BoletoItem entities the shared GenericRepository data access, with no extra members.
 */
using Models;
using Models.Financeiro;

namespace Repository.Financeiro
{
	public class BoletoItemRepository : GenericRepository<BoletoItem>
	{
		public BoletoItemRepository(EntitiesContext context) : base(context)
		{
		}

		
	}
}
