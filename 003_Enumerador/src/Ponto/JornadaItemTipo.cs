using System.ComponentModel;

namespace Enumerador.Ponto
{
    /// <summary>
    /// Kind of a time sheet's day item; the numbers follow JornadaTrabalhoDiaTipo where the names match.
    /// </summary>
    public enum JornadaItemTipo
    {
        [Description("Falta")] Falta = 5,
        [Description("Falta Justificada")] FaltaJustificada = 6,
        [Description("Férias")] Ferias = 7,
        [Description("Licença/Afastamento")] Licenca = 8,
        [Description("Compensação")] Compensacao = 9,
        [Description("Folga")] Folga = 10,
    }
}
