using System.ComponentModel;

namespace Enumerador.Movimentacao
{
    /// <summary>
    /// Which date of the cash registers the closing reports filter on (CaixaFechamentoRelatorioFiltroViewModel.Periodo).
    /// </summary>
    public enum CaixaFechamentoPeriodo
    {
        [Description("Abertura")] Inicio = 0,
        [Description("Fechamento")] Fechamento = 1,
    }
}
