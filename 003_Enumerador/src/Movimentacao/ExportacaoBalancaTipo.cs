/*
 * Says whether a scale export includes, changes or deletes items, valued 0, 1 and 2.
 */
using System.ComponentModel;


namespace Enumerador.Movimentacao
{
    public enum ExportacaoBalancaTipo : int
    {
        [Description("Inclusão de itens")]
        InclusaoDeItens = 0,
        [Description("Alteração de itens")]
        AlteracaoDeItens = 1,
        [Description("Exclusao de itens")]
        ExclusaoDeItens = 2
    }
}
