using System.ComponentModel;

namespace Enumerador.Financeiro
{
    /// <summary>
    /// Situation of a debt negotiation.
    /// </summary>
    public enum NegociacaoSituacao
    {
        [Description("Negociada")]
        Negociada = 0,

        [Description("Cancelado")]
        Cancelado = 1
    }
}
