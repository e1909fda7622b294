using System.ComponentModel;

namespace Enumerador.Movimentacao
{
    /// <summary>State of a till session (Caixa): open, or closed by its operator.</summary>
    public enum CaixaSituacao
    {
        [Description("Aberto")] Aberto = 0,
        [Description("Encerrado")] Encerrado = 1,
    }
}
