using System.ComponentModel;

namespace Enumerador.Gerencia
{
    /// <summary>
    /// Environments numbered 0 to 13 in listed order, each with its display text in a Description
    /// attribute. ERP at 0 is what a field left at its default holds.
    /// </summary>
    public enum FluxoAmbiente
    {
        [Description("ERP")]
        ERP = 0,

        [Description("iPOS PDV Destkop")]
        IPOSPDVDesktop = 1,

        [Description("iPOS PDV Mobile")]
        IPOSPDVMobile = 2,

        [Description("Integrador iPOS")]
        IntegradorIPOS = 3,

        [Description("Sincronizador")]
        Sincronizador = 4,

        [Description("WebAPI")]
        WebAPI = 5,

        [Description("Auto Atendimento")]
        AutoAtendimento = 6,

        [Description("Portal do Contador")]
        PortalDoContador = 7,

        [Description("iPOS CallCenter")]
        IPOSCallCenter = 8,

        [Description("Meu LanroVia")]
        MeuLanroVia = 9,

        [Description("App Interno")]
        AppInterno = 10,

        [Description("API BI")]
        APIBI = 11,

        [Description("iTake")]
        Itake = 12,

        /// <summary>
        /// DevOps has the highest value, 13. Adding new members after it keeps every existing
        /// number unchanged.
        /// </summary>
        [Description("DevOps")]
        DevOps = 13
    }
}
