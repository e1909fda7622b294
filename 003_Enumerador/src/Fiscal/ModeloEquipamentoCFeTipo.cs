using System.ComponentModel;

namespace Enumerador.Fiscal
{
    /// <summary>
    /// Equipment integration modes numbered 1 to 3. Each description begins with that same number,
    /// e.g. "2 - Dinamico_stdcall".
    /// </summary>
    public enum ModeloEquipamentoCFeTipo
    {
        [Description("1 - Dinamico_cdecl")]
        Dinamico_cdecl = 1,

        [Description("2 - Dinamico_stdcall")]
        Dinamico_stdcall = 2,

        [Description("3 - MFE Integrador")]
        MFE_Integrador = 3
    }
}
