using System.ComponentModel;

namespace Enumerador.Financeiro.Comissao
{
    /// <summary>
    /// Who earns the commission of a finished production step, numbered as
    /// Enumerador.CRM.IntegracaoOrdemServicoTipo (Individual 0, Equipe 1).
    /// </summary>
    public enum EIntegracaoOrdemServicoTipo
    {
        [Description("Colaborador finalizador")]
        COLABORADORFINALIZADOR = 0,

        [Description("Responsável")]
        RESPONSAVEL = 1
    }
}
