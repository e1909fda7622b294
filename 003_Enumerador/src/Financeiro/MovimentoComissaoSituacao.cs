using System.ComponentModel;

namespace Enumerador.Financeiro
{
    /// <summary>
    /// Situation of a sale commission in the commission closing.
    /// </summary>
    public enum MovimentoComissaoSituacao
    {
        [Description("Liberado")]
        Liberado = 0,

        [Description("Em fechamento")]
        EmFechamento = 1,

        [Description("Fechada")]
        Fechada = 2
    }
}
