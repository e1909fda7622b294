using System.ComponentModel;

namespace Enumerador.Pdv
{
    /// <summary>
    /// Sync state of a record kept on the till (SincronizacaoStatus): Todos still has everything to send.
    /// </summary>
    public enum SincronizacaoRegistroStatus
    {
        [Description("Todos")] Todos = 0,
        [Description("Sincronizado")] Sincronizado = 1,
    }
}
