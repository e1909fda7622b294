using System.ComponentModel;

namespace Enumerador.Configuracao
{
    /// <summary>
    /// Kind of a device (Configuracao.Dispositivo.Tipo). 0 means not chosen yet: saving refuses it.
    /// </summary>
    public enum TipoDispositivo
    {
        [Description("PDV")]
        PDV = 1,
        [Description("Frente de Caixa Mobile")]
        FrenteCaixaMobile = 2,
        [Description("Balança")]
        Balanca = 3,
        [Description("API de Integração")]
        ApiIntegracao = 4,
        [Description("Self Checkout")]
        SelfCheckout = 5,
        [Description("iStock")]
        IStock = 6,
        [Description("Sincronizador Nuvem")]
        SincronizadorNuvem = 7,
        [Description("API Nuvem")]
        APINuvem = 8,
    }
}
