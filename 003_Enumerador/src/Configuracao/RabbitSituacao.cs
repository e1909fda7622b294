using System.ComponentModel;

namespace Enumerador.Configuracao
{
    /// <summary>State of a stored sync message (Gerenciador Mensageiro.Situacao): Pendente waits for a resend.</summary>
    public enum RabbitSituacao
    {
        [Description("Pendente")]
        Pendente = 0,
        [Description("Enviado")]
        Enviado = 1,
    }
}
