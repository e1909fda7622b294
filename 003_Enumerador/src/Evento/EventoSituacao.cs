/*
 * Declares the event states, with display labels held in Description attributes; an unset value
 * reads as Aberto, which is 0.
 */
using System.ComponentModel;

namespace Enumerador.Evento
{
    public enum EventoSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        [Description("Encerrado")]
        Encerrado = 1,
        [Description("Excluido")]
        Excluido = 2,
        [Description("Iniciado")]
        Iniciado = 3,
        [Description("Cancelado")]
        Cancelado = 4
    }
}
