using System.ComponentModel;

namespace Enumerador.Gerenciador
{
    /// <summary>State of a queued job (Gerenciador CargaTrabalho.Situacao); a new or re-queued job is Pendente.</summary>
    public enum CargaTrabalhoSituacao : int
    {
        [Description("Pendente")]
        Pendente = 0,
    }
}
