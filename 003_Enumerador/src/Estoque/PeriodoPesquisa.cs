using System.ComponentModel;

namespace Enumerador.Estoque
{
    /// <summary>
    /// Which date a stock count search filters on (BalancoFiltroViewModel.TipoPeriodo).
    /// </summary>
    public enum PeriodoPesquisa
    {
        [Description("Inclusão")] Inclusao = 0,
        [Description("Alteração")] Alteracao = 1,
        [Description("Início")] Inicio = 2,
        [Description("Fim")] Fim = 3,
    }
}
