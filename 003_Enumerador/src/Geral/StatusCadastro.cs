using System.ComponentModel;

namespace Enumerador.Geral
{
    /// <summary>
    /// Record states numbered 0 to 3, each with Description text. Normal at 0 is the default value.
    /// </summary>
    public enum StatusCadastro
    {
        [Description("Normal")]
        Normal = 0,

        [Description("Excluído")]
        Excluido = 1,

        [Description("Transferido")]
        Transferido = 2,

        [Description("Aguardando Autorização")]
        AguardandoAutorizacao = 3
    }
}
