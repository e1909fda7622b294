/*
 * Gives ContaComissao entities the shared GenericRepository data access with no extra queries.
 */
using Infra.Extensions;
using Models;
using Models.dbo;
using Models.Financeiro;
using Repository.dbo;

namespace Repository.Financeiro
{
    public class ContaComissaoRepository : GenericRepository<ContaComissao>
    {
        public ContaComissaoRepository(EntitiesContext context) : base(context) { }
    }
}
