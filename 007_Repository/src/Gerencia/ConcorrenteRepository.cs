/*
 * Repository for Concorrente rows over the shared EntitiesContext, adding a query that projects
 * every row into id/name combo-box items sorted by name.
 */
using Models;
using Models.Gerencia;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Gerencia
{
    public class ConcorrenteRepository : GenericRepository<Concorrente>
    {
        public ConcorrenteRepository(EntitiesContext context) : base(context)
        {                   
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox()
        {
            return context.Concorrente.Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }
    }
}
