/*
 * Data access for ContratoSocio records that adds nothing beyond GenericRepository's inherited
 * behavior.
 */
using Models;
using Models.Contratos;
using System.Data.SqlClient;
using System.Web;

namespace Repository.Contratos
{
    public class ContratoSocioRepository : GenericRepository<ContratoSocio>
    {
        public ContratoSocioRepository(Models.EntitiesContext context) : base(context) { }


    }
}
