using System.ComponentModel;

namespace Enumerador.Financeiro
{
    /// <summary>
    /// Situation of a receivable commission in the commission closing.
    /// </summary>
    public enum ContaComissaoSituacao
    {
        [Description("Em aberto")]
        EmAberto = 0,

        [Description("Fechada")]
        Fechada = 1
    }
}
