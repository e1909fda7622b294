/*
 * Data access for AtendimentoSituacao records that adds nothing beyond GenericRepository's
 * inherited behavior.
 */
using Models;
using Models.Crm;
using System.Data.SqlClient;
using System.Web;

namespace Repository.Contratos
{
    public class AtendimentoSituacaoRepository : GenericRepository<AtendimentoSituacao>
    {
        public AtendimentoSituacaoRepository(Models.EntitiesContext context) : base(context) { }


    }
}
