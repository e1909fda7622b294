using System.ComponentModel;

namespace Enumerador.Fiscal
{
    /// <summary>
    /// Manifest event kinds numbered 3 to 6, each with Description text. No member is 0, 1 or 2, so
    /// those integers cast to unnamed values.
    /// </summary>
    public enum ManifestoEvento
    {
        [Description("Confirmação da Operação")]
        ConfirmacaoOperacao = 3,

        [Description("Ciência da Emissão")]
        CienciaEmissao = 4,

        [Description("Desconhecimento da Operação")]
        DesconhecientoOperacao = 5,

        [Description("Operação não Realizada")]
        OperacaoNaoRealizada = 6
    }
}
