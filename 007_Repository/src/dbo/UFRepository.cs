/*
 * Builds combo-box lists of UFs. Each method loads the whole UF table untracked, then projects and
 * sorts in memory.
 */
using Models;
using Models.dbo;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.dbo
{
    public class UFRepository : GenericRepository<UF>
    {
        public UFRepository(EntitiesContext context) : base(context)
        {

        }

        public IEnumerable<ComboBoxByteID> ObterTodosComboBox()
        {
            return context.UF.AsNoTracking().ToList().Select(s => new ComboBoxByteID()
            {
                id = s.ID,
                nome = s.Sigla
            }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxByteID> ObterTodosComboBoxComIDNome()
        {
            // Sorting is by the text "ID - Nome", not by the number, so an ID of 10 comes before
            // an ID of 2, because '1' sorts before '2'.
            return context.UF.AsNoTracking().ToList().Select(s => new ComboBoxByteID()
            {
                id = s.ID,
                nome = $"{s.ID} - {s.Nome}"
            }).OrderBy(o => o.nome);
        }
    }
}
