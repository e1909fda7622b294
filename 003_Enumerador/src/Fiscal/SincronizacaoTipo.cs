using System.ComponentModel;

namespace Enumerador.Fiscal
{
    /// <summary>
    /// Whether a document came in one by one or in a list.
    /// </summary>
    public enum SincronizacaoTipo
    {
        [Description("Individual")]
        Individual = 0,

        [Description("Lista")]
        Lista = 1
    }
}
