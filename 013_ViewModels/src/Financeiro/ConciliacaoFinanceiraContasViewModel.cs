/*
 * Holds reconciliation results for one period: the account rows in Contas, the adjustment rows in
 * Ajustes, and totals taken from a file. The conciliated, non-conciliated and not-found totals and
 * counts are recomputed from Contas on every read by filtering on Situacao. The TotalArquivo
 * figures are stored values set elsewhere. The constructor starts both lists empty, so the
 * computed totals return 0 instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewModels.Financeiro
{
    public class ConciliacaoFinanceiraContasViewModel
    {
        public ConciliacaoFinanceiraContasViewModel()
        {
            Contas = new List<ConciliacaoFinanceiraContasItemViewModel>();
            Ajustes = new List<ConciliacaoFinanceiroArquivoAjustesViewModel>();
        }

        public byte Tipo { get; set; }

        public DateTime Inicio { get; set; }

        public DateTime Fim { get; set; }

        /// <summary>
        /// Situacao 0 matches situacaoTipo.EncontradaSemProblemas, and the totals below use 1 and
        /// 2. Rows with 3 are counted in none of these totals.
        /// </summary>
        public decimal TotalConciliados => Contas.Where(w => w.Situacao == 0).Sum(s => s.TotalPagamento);
        
        public int TotalConciliadosQtde => Contas.Count(w => w.Situacao == 0);

        public decimal TotalNaoConciliados => Contas.Where(w => w.Situacao == 1).Sum(s => s.TotalPagamento);

        public int TotalNaoConciliadosQtde => Contas.Count(w => w.Situacao == 1);

        public decimal TotalNaoEncontrados => Contas.Where(w => w.Situacao == 2).Sum(s => s.TotalPagamento);

        public int TotalNaoEncontradosQtde => Contas.Count(w => w.Situacao == 2);

        public string TotalConciliadosFormatado => TotalConciliados.ToString("N");

        public string TotalNaoConciliadosFormatado => TotalNaoConciliados.ToString("N");

        public string TotalNaoEncontradosFormatado => TotalNaoEncontrados.ToString("N");

        /// <summary>
        /// Reads the description of Tipo from the ConciliacaoFinanceiraPeriodo enum through
        /// GenericEnum.
        /// </summary>
        public string TipoNome => Enumerador.GenericEnum<Enumerador.Financeiro.ConciliacaoFinanceiraPeriodo>.GetDescription(Tipo);

        public string InicioFormatado => Inicio.ToShortDateString();

        public string FimFormatado => Fim.ToShortDateString();

        public decimal TotalArquivoBruto { get; set; }

        public decimal TotalArquivoTaxaAdm { get; set; }

        public decimal TotalArquivoTaxaAntecipacao { get; set; }

        /// <summary>
        /// Stored, not computed from TotalArquivoAjustesDebito and TotalArquivoAjustesCredito;
        /// nothing here ties the three values together.
        /// </summary>
        public decimal TotalArquivoAjustes { get; set; }

        public decimal TotalArquivoAjustesDebito { get; set; }

        public decimal TotalArquivoAjustesCredito { get; set; }

        public decimal TotalArquivoLiquido { get; set; }

        public int TotalArquivoQtde { get; set; }
        
        public string TotalArquivoBrutoFormatado => TotalArquivoBruto.ToString("N");

        public string TotalArquivoTaxaAdmFormatado => TotalArquivoTaxaAdm.ToString("N");

        public string TotalArquivoTaxaAntecipacaoFormatado => TotalArquivoTaxaAntecipacao.ToString("N");

        public string TotalArquivoAjustesFormatado => TotalArquivoAjustes.ToString("N");

        public string TotalArquivoLiquidoFormatado => TotalArquivoLiquido.ToString("N");

        public List<ConciliacaoFinanceiraContasItemViewModel> Contas { get; set; }

        public List<ConciliacaoFinanceiroArquivoAjustesViewModel> Ajustes { get; set; }
    }
}
