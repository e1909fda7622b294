using System.ComponentModel;

namespace Enumerador.Financeiro.Comissao
{
    /// <summary>
    /// What a production step hands on to the commission of its service order.
    /// </summary>
    public enum EIntegracaoTipo
    {
        [Description("Nenhum")]
        NENHUM = 0,

        [Description("Finalizar processo")]
        FINALIZARPROCESSO = 1
    }
}
