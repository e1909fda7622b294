/*
 * Shapes a detailed, consolidated cash-flow report as month-by-month rows. The outer model keeps
 * six parallel series: opening balance, income, expenses, running total, profit or loss, and
 * profitability. Each entry is a month label with value, planned and actual amounts held as
 * ready-made text. The account-plan model pairs one plan name with its own months.
 */
using System.Collections.Generic;

namespace ViewModels.Financeiro
{
    public class FluxoCaixaModeloDetalhadoConsolidadoViewModel
    {
        /// <summary>
        /// All six series start empty, so code filling the report can add months to each without a
        /// null check.
        /// </summary>
        public FluxoCaixaModeloDetalhadoConsolidadoViewModel()
        {
            SaldoInicial = new List<FluxoCaixaModeloDetalhadoConsolidadoMesViewModel>();
            Receitas = new List<FluxoCaixaModeloDetalhadoConsolidadoMesViewModel>();
            Despesas = new List<FluxoCaixaModeloDetalhadoConsolidadoMesViewModel>();
            Acumulado = new List<FluxoCaixaModeloDetalhadoConsolidadoMesViewModel>();
            LucroPrejuizo = new List<FluxoCaixaModeloDetalhadoConsolidadoMesViewModel>();
            Lucratividade = new List<FluxoCaixaModeloDetalhadoConsolidadoMesViewModel>();
        }

        public List<FluxoCaixaModeloDetalhadoConsolidadoMesViewModel> SaldoInicial { get; set; }

        public List<FluxoCaixaModeloDetalhadoConsolidadoMesViewModel> Receitas { get; set; }

        public List<FluxoCaixaModeloDetalhadoConsolidadoMesViewModel> Despesas { get; set; }

        public List<FluxoCaixaModeloDetalhadoConsolidadoMesViewModel> Acumulado { get; set; }

        public List<FluxoCaixaModeloDetalhadoConsolidadoMesViewModel> LucroPrejuizo { get; set; }

        public List<FluxoCaixaModeloDetalhadoConsolidadoMesViewModel> Lucratividade { get; set; }
    }

    /// <summary>
    /// Amounts are strings, so they arrive already formatted and cannot be summed here.
    /// </summary>
    public class FluxoCaixaModeloDetalhadoConsolidadoMesViewModel
    {
        public string Mes { get; set; }

        public string Valor { get; set; }

        public string Previsto { get; set; }

        public string Real { get; set; }
    }

    public class FluxoCaixaModeloDetalhadoPlanoContaViewModel
    {
        public string PlanoConta { get; set; }

        /// <summary>
        /// Not created by any constructor, so Meses is null until assigned.
        /// </summary>
        public  List<FluxoCaixaModeloDetalhadoConsolidadoMesViewModel> Meses { get; set; }
    }
}
