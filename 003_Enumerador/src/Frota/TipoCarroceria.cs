using System.ComponentModel;

namespace Enumerador.Frota
{
    /// <summary>
    /// Body types numbered 0 to 5, each with Description text. NaoAplicável at 0 is what a field
    /// left at its default holds.
    /// </summary>
    public enum TipoCarroceria
    {
        [Description("Não aplicável")]
        NaoAplicável = 0,

        [Description("Aberta")]
        Aberta = 1,

        [Description("Fechada/Baú")]
        FechadaBau = 2,

        [Description("Granelera")]
        Granelera = 3,

        [Description("Porta Container")]
        PortaContainer = 4,

        [Description("Sider")]
        Sider = 5
    }
}
