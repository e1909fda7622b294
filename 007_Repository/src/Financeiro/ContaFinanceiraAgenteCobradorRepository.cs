/*
 * Repository queries over the agente cobrador records tied to financial accounts. Both queries
 * scope rows to a company through the linked ContaFinanceira and keep only rows whose Status
 * equals the Normal register status.
 */
using System.Collections.Generic;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Financeiro
{
    public class ContaFinanceiraAgenteCobradorRepository : GenericRepository<Models.Financeiro.ContaFinanceiraAgenteCobrador>
    {
        public ContaFinanceiraAgenteCobradorRepository(Models.EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns every Normal-status row of one account. Because the company is checked on the
        /// account, an account ID from another company yields an empty list.
        /// </summary>
        public IList<Models.Financeiro.ContaFinanceiraAgenteCobrador> GetPorContaFinanceira(int contaFinanceiraID, int empresaID)
        {
            return context.ContaFinanceiraAgenteCobrador.Where(w => w.ContaFinanceira.EmpresaID == empresaID && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && w.ContaFinanceiraID == contaFinanceiraID).ToList();
        }

        public IList<ComboBoxMedioID> GetAtivosComboBox(int empresaId, long estabelecimentosId)
        {
            // An account with no establishment links passes for any establishment; otherwise one
            // of its links must match estabelecimentosId. ToList runs the database query first, so
            // the projection and the sort by Informacoes happen in memory.
            return context.ContaFinanceiraAgenteCobrador.Where(w => w.ContaFinanceira.EmpresaID == empresaId && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && w.Ativo &&
                                                                    (!w.ContaFinanceira.ContaFinanceiraEstabelecimento.Any() || w.ContaFinanceira.ContaFinanceiraEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentosId)))
                                                        .ToList().Select(s => new ComboBoxMedioID
                                                        {
                                                            id = s.ID,
                                                            nome = s.Informacoes,
                                                            identicicacao = s.CedenteCNPJ
                                                        }).OrderBy(o => o.nome).ToList();
        }
    }
}
