using System.ComponentModel;

namespace Enumerador.Gerencia
{
    /// <summary>
    /// Holds three enums. Priority runs from Baixa at 0 to Alta at 2, so a larger value means
    /// higher priority. The two quality enums each start at 0.
    /// </summary>
    public enum FluxoPrioridade
    {
        [Description("Baixa")]
        Baixa = 0,

        /// <summary>
        /// The member for "Média" is named Medida and sits at 1, between Baixa and Alta.
        /// </summary>
        [Description("Média")]
        Medida = 1,

        [Description("Alta")]
        Alta = 2
    }

    public enum FluxoQualidadeSituacao
    {
        [Description("Sem Erro")]
        SemErro = 0,

        [Description("Com Erro")]
        ComErro = 1
    }

    public enum FluxoQualidadeTipo
    {
        [Description("Conseguiu Executar")]
        ConseguiuExecutar = 0,

        [Description("Falta de Informação")]
        FaltaDeInformacao = 1,

        [Description("Incapacidade Técnica")]
        IncapacidadeTecnica = 2
    }
}
