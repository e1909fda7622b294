using System.ComponentModel;

namespace Enumerador.Gerencia
{
    /// <summary>
    /// Values 0 to 8 follow one another, and Outros is 100, which leaves room for later statuses.
    /// The numbers do not give the order of the workflow, because Triagem comes after EmAndamento.
    /// The caption for PosAtendimento is stored as a bytes string, so check the file's encoding
    /// before editing it.
    /// </summary>
    public enum FluxoStatus
    {
        /// <summary>
        /// Pendente
        /// </summary>
        [Description("Pendente")]
        Pendente = 0,

        /// <summary>
        /// Em Andamento
        /// </summary>
        [Description("Em Andamento")]
        EmAndamento = 1,

        /// <summary>
        /// Triagem
        /// </summary>
        [Description("Triagem")]
        Triagem = 2,

        /// <summary>
        /// Em Desenvolvimento
        /// </summary>
        [Description("Em Desenvolvimento")]
        EmDesenvolvimento = 3,

        /// <summary>
        /// Finalizado
        /// </summary>
        [Description("Finalizado")]
        Finalizado = 4,

        /// <summary>
        /// Arquivado
        /// </summary>
        [Description("Arquivado")]
        Arquivado = 5,

        /// <summary>
        /// Pós Atendimento
        /// </summary>
        [Description("P�s Atendimento")]
        PosAtendimento = 6,

        /// <summary>
        /// Em Teste
        /// </summary>
        [Description("Em Teste")]
        EmTeste = 7,

        /// <summary>
        /// Pendente Qualidade
        /// </summary>
        [Description("Pendente Qualidade")]
        PendenteQualidade = 8,

        /// <summary>
        /// Outros
        /// </summary>
        [Description("Outros")]
        Outros = 100
    }
}
