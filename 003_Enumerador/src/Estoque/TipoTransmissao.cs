using System.ComponentModel;

namespace Enumerador.Estoque
{
    /// <summary>
    /// What a stock count's workload sent to the counting devices asks of them.
    /// </summary>
    public enum TipoTransmissao
    {
        [Description("Enviar")] Enviar = 0,
        [Description("Finalizar")] Finalizar = 1,
    }
}
