using System.ComponentModel;

namespace Enumerador.Frota
{
    /// <summary>
    /// Rodoviario is at 0 and Aquaviario at 1. The leading zero in 01 still gives 1.
    /// </summary>
    public enum DocumentoModalidade
    {
        [Description("Rodoviário")]
        Rodoviario = 0,

        [Description("Aquaviário")]
        Aquaviario = 01
    }
}
