using System.ComponentModel;
namespace Enumerador.Frota
{
    /// <summary>
    /// Rodado types numbered 1 to 6, each with Description text. Outros comes last at 6, and 0 has
    /// no member.
    /// </summary>
    public enum TipoRodado
    {
        [Description("Truck")]
        Truck = 1,

        [Description("Toco")]
        Toco = 2,

        [Description("Cavalo Mecânico")]
        CavaloMecanico = 3,

        [Description("VAN")]
        VAN = 4,

        [Description("Utilitário")]
        Utilitario = 5,

        [Description("Outros")]
        Outros = 6
    }
}
