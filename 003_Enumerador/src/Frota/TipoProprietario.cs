using System.ComponentModel;

namespace Enumerador.Frota
{
    /// <summary>
    /// Owner types numbered 0 to 2, each with Description text. Outros comes last at 2.
    /// </summary>
    public enum TipoProprietario
    {
        [Description("TAC-Agregado")]
        TACAgregado = 0,

        [Description("TAC Independente")]
        TACIndependente = 1,

        [Description("Outros")]
        Outros = 2
    }
}
