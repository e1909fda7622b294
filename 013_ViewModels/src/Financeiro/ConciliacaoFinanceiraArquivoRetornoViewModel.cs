/*
 * Groups two lists of records: payment lines (ConciliacaoFinanceiraArquivoViewModel) and
 * adjustment lines (ConciliacaoFinanceiroArquivoAjustesViewModel). The constructor starts both
 * lists empty, so callers can append without null checks.
 */
using System.Collections.Generic;

namespace ViewModels.Financeiro
{
    public class ConciliacaoFinanceiraArquivoRetornoViewModel
    {
        public ConciliacaoFinanceiraArquivoRetornoViewModel()
        {
            Pagamentos = new List<ConciliacaoFinanceiraArquivoViewModel>();
            Ajustes = new List<ConciliacaoFinanceiroArquivoAjustesViewModel>();
        }

        public List<ConciliacaoFinanceiraArquivoViewModel> Pagamentos { get; set; }

        public List<ConciliacaoFinanceiroArquivoAjustesViewModel> Ajustes { get; set; }
    }
}
