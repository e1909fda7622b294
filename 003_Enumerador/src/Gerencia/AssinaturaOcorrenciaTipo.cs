using System.ComponentModel;

namespace Enumerador.Gerencia
{
    /// <summary>
    /// Occurrence kinds: Erro at 0, the default, Melhoria at 1 and Ocorrencia at 2.
    /// </summary>
    public enum AssinaturaOcorrenciaTipo
    {
        [Description("Erro")]
        Erro = 0,

        [Description("Melhoria")]
        Melhoria = 1,

        [Description("Ocorrência")]
        Ocorrencia = 2
    }
}
