// Stand-in for ACBrLib.Core's general enums (not served by any package registry): how the native
// library answers and logs. Only the members this program calls.
namespace ACBrLib.Core
{
    public enum TipoResposta
    {
        INI = 0,
        XML = 1,
        JSON = 2
    }

    public enum CodResposta
    {
        UTF8 = 0,
        ANSI = 1
    }

    public enum NivelLog
    {
        logNenhum = 0,
        logSimples = 1,
        logNormal = 2,
        logCompleto = 3,
        logParanoico = 4
    }
}
