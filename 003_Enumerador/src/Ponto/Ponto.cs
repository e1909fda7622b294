/*
 * Enumerations for time tracking: holiday scope, shift schemes, the kind of each workday, how a
 * workday is entered, bulk entries, how an employee clocks in and what is captured when they do.
 * Each member has an explicit number and a Description with its display text. Types that start at
 * 0 default to their first member; JornadaTrabalhoTipo and LancamentoColetivoTipo start at 1, so
 * their default 0 names no member.
 */
using System.ComponentModel;

namespace Enumerador.Ponto
{
    public enum FeriadoTipo
    {
        [Description("Nacional")] Nacional = 0,
        [Description("Estadual")] Estadual = 1,
        [Description("Municipal")] Municipal = 2,
    }

    /// <summary>
    /// The shift names begin with an underscore because a C# identifier cannot start with a digit.
    /// The Description holds the plain text, such as 12x36.
    /// </summary>
    public enum HorarioTipo
    {
        [Description("Normal")] Normal = 0,
        [Description("Jornada Livre")] JornadaLivre = 1,
        [Description("12x36")] _12x36 = 2,
        [Description("24x72")] _24x72 = 3,
    }

    public enum JornadaTrabalhoDiaTipo
    {
        [Description("Nenhum")] Nenhum = 0,
        [Description("Normal")] Normal = 1,
        [Description("Feriado")] Feriado = 2,
        [Description("Ausência")] Ausencia = 3,
        [Description("Suspensão")] Suspensao = 4,
        [Description("Falta")] Falta = 5,
        [Description("Falta Justificada")] FaltaJustificada = 6,
        [Description("Férias")] Ferias = 7,
        [Description("Licença/Afastamento")] LicencaAfastamento = 8,
        [Description("Compensação")] Compensacao = 9,
    }

    public enum JornadaTrabalhoTipo
    {
        [Description("Manual")] Manual = 1,
        [Description("Ponto")] Ponto = 2,
    }

    public enum LancamentoColetivoTipo
    {
        [Description("Afastamento")] Afastamento = 1,
        [Description("Folga")] Folga = 2,
        [Description("Hora Extra")] HoraExtra = 3,
        [Description("Férias")] Ferias = 4,
        [Description("Alocação")] Alocacao = 5,
        [Description("Compensação")] Compensacao = 6,
    }

    public enum PontoModelo
    {
        [Description("Bater ponto com usuario lanrovia")] BaterPontoComUsuarioLanrovia = 0,
        [Description("Bater ponto com CPF")] BaterPontoComCPF = 1,
    }

    /// <summary>
    /// CapturarFotoLocalizacao is its own value, 2, and not a bit mix. Combining CapturarFoto (1)
    /// and Localizacao (3) with | gives 3, which is just Localizacao, so the choices cannot be
    /// combined bitwise.
    /// </summary>
    public enum PontoSolicitar
    {
        [Description("Nenhuma Informação")] NenhumaInformação = 0,
        [Description("Capturar Foto")] CapturarFoto = 1,
        [Description("Capturar Foto e Localização")] CapturarFotoLocalizacao = 2,
        [Description("Localização")] Localizacao = 3,
    }
}
