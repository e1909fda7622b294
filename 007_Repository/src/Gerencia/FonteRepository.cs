/*
 * Projects every Fonte row to an id/nome combo item sorted by name, as a deferred query that runs
 * only when enumerated.
 */
using Models;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Gerencia
{
    public class FonteRepository : GenericRepository<Models.Gerencia.Fonte>
    {
        public FonteRepository(EntitiesContext context) : base(context) { }

        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox() =>
            context.Fonte.Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
    }
}
