using System.ComponentModel;

namespace Enumerador.Pdv
{
    /// <summary>
    /// How a record reached the till (SincronizacaoTipo): created there or received.
    /// </summary>
    public enum SincronizacaoRegistroTipo
    {
        [Description("Novo")] Novo = 0,
        [Description("Recebido")] Recebido = 1,
    }
}
