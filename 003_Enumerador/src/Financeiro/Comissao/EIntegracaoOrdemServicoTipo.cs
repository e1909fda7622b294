using System.ComponentModel;

namespace Enumerador.Financeiro.Comissao
{
    /// <summary>
    /// Who earns the commission of a finished production step.
    /// </summary>
    public enum EIntegracaoOrdemServicoTipo
    {
        [Description("Responsável")]
        RESPONSAVEL = 0,

        [Description("Colaborador finalizador")]
        COLABORADORFINALIZADOR = 1
    }
}
