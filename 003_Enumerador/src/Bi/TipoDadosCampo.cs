using System.ComponentModel;

namespace Enumerador.Bi
{
    /// <summary>Data type of a dashboard result field (DashboardResultadoCampo.Tipo), which decides how it is selected, grouped and shown.</summary>
    public enum TipoDadosCampo
    {
        [Description("Texto")] Texto = 0,
        [Description("Inteiro (bigint)")] Inteiro = 1,
        [Description("Inteiro (int)")] InteiroPequeno = 2,
        [Description("Decimal")] Decimal = 3,
        [Description("Data")] Data = 4,
        [Description("Data e Hora")] DataTime = 5,
        [Description("Hora")] Hora = 6,
        [Description("Booleano")] Booleano = 7,
        [Description("Enumerador")] Enumerador = 8,
        [Description("Enumerador Inteiro")] EnumeradorInteiro = 9,
        [Description("Inteiro (smallint)")] Inteiro2 = 10,
        [Description("Inteiro (tinyint)")] Inteiro3 = 11,
    }
}
