/*
 * Gives price-update item rows the shared create, read, update and delete behaviour of
 * GenericRepository over the EntitiesContext it is handed.
 */
using Infra.Resource;
using Models;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System.Data.Entity;

namespace Repository.Movimentacao
{
    public class AtualizaPrecoItemRepository : GenericRepository<AtualizaPrecoItem>
    {
        public AtualizaPrecoItemRepository(EntitiesContext context)
            : base(context) { }
    }
}
