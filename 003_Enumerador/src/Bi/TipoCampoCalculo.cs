using System.ComponentModel;

namespace Enumerador.Bi
{
    /// <summary>Operand of a dashboard calculation (DashboardTabItemCalculo.Tipo): a result field, a typed value or a function (Funcoes).</summary>
    public enum TipoCampoCalculo
    {
        [Description("Resultado")] Resultado = 0,
        [Description("Digitado")] Digitado = 1,
        [Description("Função")] Funcao = 2,
    }
}
