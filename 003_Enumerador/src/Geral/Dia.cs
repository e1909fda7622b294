using System.ComponentModel;

namespace Enumerador.Geral
{
    /// <summary>
    /// Weekdays from Domingo at 0 to Sabado at 6, the same numbering as System.DayOfWeek. An
    /// integer cast therefore maps DayOfWeek.Monday to SegundaFeira.
    /// </summary>
    public enum Dia
    {
        [Description("Domingo")]
        Domingo = 0,
        [Description("Segunda-Feira")]
        SegundaFeira = 1,
        [Description("Terça-Feira")]
        TercaFeira = 2,
        [Description("Quarta-Feira")]
        QuartaFeira = 3,
        [Description("Quinta-Feira")]
        QuintaFeira = 4,
        [Description("Sexta-Feira")]
        SextaFeira = 5,
        [Description("Sábado")]
        Sabado = 6
    }
}
