using Models;
using Models.Financeiro;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Financeiro;

namespace Repository.Movimentacao
{
    /// <summary>
    /// Card acquirer totals, read from the payments (ContaPagamento) by payment method.
    /// </summary>
    public class AdquirenteRepository : GenericRepository<FormaPagamento>
    {
        public AdquirenteRepository(EntitiesContext context)
             : base(context)
        {

        }

        /// <summary>
        /// One row per payment method: gross value paid, the method's card fee rate and the
        /// administration fees charged on those payments.
        /// </summary>
        public List<FormaPagamentoViewModel> CarregaFormaPagamento()
        {
            return context.ContaPagamento
                .GroupBy(g => g.FormaPagamento)
                .Select(x => new FormaPagamentoViewModel
                {
                    ID = x.Key.ID,
                    Tipo = x.Key.Tipo,
                    Nome = x.Key.Nome,
                    Valor = x.Sum(s => s.Total),
                    Taxa = x.Key.CartaoTaxa ?? 0,
                    TaxaValor = x.Sum(s => s.ValorTaxaAdministracao ?? 0)
                }).ToList();
        }
    }
}
