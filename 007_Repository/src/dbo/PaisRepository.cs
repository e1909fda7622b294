/*
 * Builds country lists for combo boxes from the inherited context. Every row is loaded untracked,
 * projected to ComboBoxMedioID and ordered by its displayed text in memory.
 */
using Microsoft.AspNet.Identity;
using Models;
using Models.dbo;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels;
using ViewModels.Componente;

namespace Repository.dbo
{    
    public class PaisRepository : GenericRepository<Pais>
    {
        public PaisRepository(EntitiesContext context)
            : base(context)
        {

        }

        /// <summary>
        /// Obtém a lista de paises em modelo para comboBox
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox()
        {
            // ToList brings every country into memory before projecting. Sorting therefore uses
            // .NET string comparison rather than the database collation.
            return context.Pais.AsNoTracking().ToList().Select(s => new ComboBoxMedioID()
            {
                id = s.ID,
                nome = s.Nome
            }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBoxComCodigoNome()
        {
            // Ordering is by the combined "Codigo - Nome" text, so it follows the code first.
            return context.Pais.AsNoTracking().ToList().Select(s => new ComboBoxMedioID()
            {
                id = s.ID,
                nome = s.Codigo + " - " + s.Nome
            }).OrderBy(o => o.nome);
        }
    }
}
