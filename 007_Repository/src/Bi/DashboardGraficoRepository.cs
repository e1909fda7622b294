/*
 * Reads dashboard chart rows from the entity context, filtering on the Tipo byte.
 */
using Infra.Resource;
using Models;
using Models.Bi;
using System.Collections.Generic;
using System.Linq;

namespace Repository.Bi
{
    public class DashboardGraficoRepository : GenericRepository<Models.Bi.DashboardGrafico>
    {
        public DashboardGraficoRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Matches Tipo exactly and runs the query at once through ToList, so no match gives an
        /// empty list.
        /// </summary>
        public List<Models.Bi.DashboardGrafico> GetPorTipo(byte tipo)
        {
            return context.DashboardGrafico.Where(x => x.Tipo == tipo).ToList();
        }

        public List<Models.Bi.DashboardGrafico> GetPorTipoModelo(byte tipo)
        {
            return context.DashboardGrafico.Where(x => x.Tipo == tipo).ToList();
        }
    }
}
