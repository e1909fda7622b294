using Infra.Resource;
using Models;
using Models.Comum;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Especial;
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
