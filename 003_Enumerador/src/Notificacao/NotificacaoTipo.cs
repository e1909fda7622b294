/*
 * Notification channels, each labeled by its Description attribute.
 */
using System.ComponentModel;

namespace Enumerador.Notificacao
{
    public enum NotificacaoTipo
    {
        [Description("Discord")] Discord = 0,
        [Description("Whatsapp")] Whatsapp = 1,
    }
}
