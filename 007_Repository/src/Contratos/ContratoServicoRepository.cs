/*
 * Data access for ContratoServico records that adds nothing beyond GenericRepository's inherited
 * behavior.
 */
using Models;
using Models.Contratos;
using System.Data.SqlClient;
using System.Web;

namespace Repository.Contratos
{
    public class ContratoServicoRepository : GenericRepository<ContratoServico>
    {
        public ContratoServicoRepository(Models.EntitiesContext context) : base(context) { }
    }
}
