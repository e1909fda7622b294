using System.ComponentModel;

namespace Enumerador.Fiscal
{
    /// <summary>
    /// Manifest states from Pendente at 1 to RejeicaoManifesto at 5, each with Description text.
    /// The numbers follow the listed order, and 0 has no name.
    /// </summary>
    public enum ManifestoSituacao
    {
        [Description("Pendente")]
        Pendente = 1,

        [Description("Manifestado")]
        Manifestado = 2,

        [Description("Realizado download")]
        RealizadoDownload = 3,

        [Description("Realizado entrada")]
        RealizadoEntrada = 4,

        [Description("Rejeição ao realizar manifesto")]
        RejeicaoManifesto = 5
    }
}
