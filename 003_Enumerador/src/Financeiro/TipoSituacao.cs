using System.ComponentModel;

namespace Enumerador
{
    /// <summary>
    /// Approval situation of a settled payment item.
    /// </summary>
    public enum TipoSituacao
    {
        [Description("Pendente")]
        Pendente = 0,

        [Description("Aprovado")]
        Aprovado = 1
    }
}
