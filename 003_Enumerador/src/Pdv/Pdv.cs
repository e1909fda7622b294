/*
 * Enumerations for synchronization: the status and platform of a sync record, how its schedule is
 * set, and the outcome and source of its log entries. Every type here numbers its members
 * explicitly from 0, so 0 is each one's default, and every member carries its display text in a
 * Description attribute.
 */
using System.ComponentModel;

namespace Enumerador.Pdv
{
    public enum SincronizaStatus
    {
        [Description("Normal")] Normal = 0,
        [Description("Concluído")] Concluido = 1,
    }

    public enum SincronizaTipo
    {
        [Description("Web")] Web = 0,
        [Description("Desktop")] Desktop = 1,
        [Description("Mobile")] Mobile = 2,
        [Description("Mobile V2")]
        MobileV2 = 3,
    }

    public enum SincronizadorHorario
    {
        [Description("Grade de Horário")] GradeDeHorario = 0,
        [Description("Intervalor Manual")] IntervaloManual = 1,
    }

    public enum SincronizadorLogSituacao
    {
        [Description("Ok")] Ok = 0,
        [Description("Erro")] Erro = 1,
        [Description("Normal")] Normal = 2,
        [Description("Início")] Inicio = 3,
    }

    /// <summary>
    /// Shares 0 and 1 with SincronizadorTipo but adds WebAPI at 2. Casting a log type of 2 to
    /// SincronizadorTipo gives a value that is not defined there.
    /// </summary>
    public enum SincronizadorLogTipo
    {
        [Description("Sincronizador")] Sincronizador = 0,
        [Description("Integrador iPOS")] IntegradorIPOS = 1,
        [Description("WebAPI")] WebAPI = 2,
    }

    public enum SincronizadorTipo
    {
        [Description("Sincronizador")] Sincronizador = 0,
        [Description("IntegradorIpos")] IntegradorIpos = 1,
    }
}
