using System.ComponentModel;

namespace Enumerador.Gerenciador
{
    /// <summary>State of a fiscal document in the Gerenciador queue (DocumentoFiscalFila.Situacao).</summary>
    public enum DocumentoFiscalFilaSituacao : int
    {
        [Description("Pendente")]
        Pendente = 0,
        [Description("Finalizado")]
        Finalizado = 1,
    }
}
