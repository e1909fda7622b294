/*
 * Gives read-only access to InformacaoComplementar: a combo box for one company, labelled and
 * sorted by Descricao and typed ComboBoxGrandeID, and a JSON projection of ID, GUID, Codigo and
 * Descricao.
 */
using Infra.Resource;
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Repository.Seguranca;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Fiscal
{
    public class InformacaoComplementarRepository : GenericRepository<Models.Fiscal.InformacaoComplementar>
    {
        public InformacaoComplementarRepository(EntitiesContext context) : base(context) { }

        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            // Descricao, not a name field, is used as both the label and the sort key; the query
            // runs only when the caller enumerates it.
            return context.InformacaoComplementar.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Descricao }).OrderBy(o => o.nome);
        }

        public object GetJson(List<Models.Fiscal.InformacaoComplementar> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.Codigo,
                i.Descricao
            });
        }
    }
}
