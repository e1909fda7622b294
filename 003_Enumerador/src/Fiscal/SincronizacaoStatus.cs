using System.ComponentModel;

namespace Enumerador.Fiscal
{
    /// <summary>
    /// Where a record stands in the synchronisation with the central server.
    /// </summary>
    public enum SincronizacaoStatus
    {
        [Description("Aguardando sincronização")]
        aguardandoSincronizacao = 0,

        [Description("Sincronizado")]
        Sincronizado = 1,

        [Description("Problemas ao consolidar")]
        ProblemasAoConsolidar = 2
    }
}
