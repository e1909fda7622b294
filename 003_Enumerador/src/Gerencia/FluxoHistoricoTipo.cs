using System.ComponentModel;

namespace Enumerador.Gerencia
{
    /// <summary>
    /// History entry kinds numbered 0 to 3: edits, comments, status changes and a change of
    /// implementer.
    /// </summary>
    public enum FluxoHistoricoTipo
    {
        [Description("Edição")]
        Edicao = 0,
        [Description("Comentário")]
        Comentario = 1,
        [Description("Status")]
        Status = 2,
        [Description("Alteração de Implantador")]
        AlteracaoImplantador = 3
    }
}
