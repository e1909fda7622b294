/*
 * Data access for ContratoSituacao records that adds one company-filtered list for combo boxes.
 */
using Models;
using Models.Contratos;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using ViewModels.Componente;

namespace Repository.Contratos
{
    public class ContratoSituacaoRepository : GenericRepository<ContratoSituacao>
    {
        public ContratoSituacaoRepository(Models.EntitiesContext context) : base(context) { }
        /// <summary>
        /// Projects the company's situations to id and name pairs sorted by name. The query is
        /// deferred, and a company with no situations yields an empty sequence.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterComboBox(int empresaId)
        {
            return this.context.ContratoSituacao
                             .Where(w => w.EmpresaID == empresaId)
                             .Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome })
                             .OrderBy(o => o.nome);

        }
    }
}
