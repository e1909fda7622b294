/*
 * Lists the call-center modes: none at 0, by neighborhood, or by map.
 */
using System.ComponentModel;

namespace Enumerador.CallCenter
{
    public enum CallCenterTipo
    {
        [Description("Nenhum")]
        Nenhum = 0,
        [Description("Bairro")]
        Bairro = 1,
        [Description("Mapa")]
        Mapa = 2,
    }
}
