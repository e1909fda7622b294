/*
 * Gives cash-history records the shared create, read, update and delete behaviour of
 * GenericRepository over the supplied EntitiesContext.
 */
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System.Data.SqlClient;

namespace Repository.Movimentacao
{
    public class CaixaHistoricoRepository : GenericRepository<CaixaHistorico>
    {
        public CaixaHistoricoRepository(EntitiesContext context)
             : base(context)
        {

        }
    }
}
