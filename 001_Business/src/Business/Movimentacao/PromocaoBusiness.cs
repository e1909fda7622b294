/*
 * Decides whether a promotion applies at a given moment by combining its per-day switches with
 * that day's time window.
 */
using Models.Movimentacao;
using System;

namespace Business.Movimentacao
{
    public class PromocaoBusiness
    {
        /// <summary>
        /// Only the branch for the weekday of data can match, and if that day is switched off the
        /// result is false without any times being read. For an enabled day, the answer comes from
        /// Infra.Resource.Data.VerificaHoraDentroDeIntervalor with that day's start and end. For
        /// example, a Monday date uses SegundaFeiraInicio and SegundaFeiraFim and ignores every
        /// other day's window.
        /// </summary>
        public static bool ValidaDiaDaSemanaEHorario(DateTime data, Promocao promocao)
        {
            if (data.DayOfWeek == DayOfWeek.Sunday && promocao.Domingo)
            {
                return Infra.Resource.Data.VerificaHoraDentroDeIntervalor(data, promocao.DomingoInicio, promocao.DomingoFim);
            }
            else if (data.DayOfWeek == DayOfWeek.Monday && promocao.SegundaFeira)
            {
                return Infra.Resource.Data.VerificaHoraDentroDeIntervalor(data, promocao.SegundaFeiraInicio, promocao.SegundaFeiraFim);
            }
            else if (data.DayOfWeek == DayOfWeek.Tuesday && promocao.TercaFeira)
            {
                return Infra.Resource.Data.VerificaHoraDentroDeIntervalor(data, promocao.TercaFeiraInicio, promocao.TercaFeiraFim);
            }
            else if (data.DayOfWeek == DayOfWeek.Wednesday && promocao.QuartaFeira)
            {
                return Infra.Resource.Data.VerificaHoraDentroDeIntervalor(data, promocao.QuartaFeiraInicio, promocao.QuartaFeiraFim);
            }
            else if (data.DayOfWeek == DayOfWeek.Thursday && promocao.QuintaFeira)
            {
                return Infra.Resource.Data.VerificaHoraDentroDeIntervalor(data, promocao.QuintaFeiraInicio, promocao.QuintaFeiraFim);
            }
            else if (data.DayOfWeek == DayOfWeek.Friday && promocao.SextaFeira)
            {
                return Infra.Resource.Data.VerificaHoraDentroDeIntervalor(data, promocao.SextaFeiraInicio, promocao.SextaFeiraFim);
            }
            else if (data.DayOfWeek == DayOfWeek.Saturday && promocao.Sabado)
            {
                return Infra.Resource.Data.VerificaHoraDentroDeIntervalor(data, promocao.SabadoInicio, promocao.SabadoFim);
            }
            // Reached only when the switch for the weekday of data is off.
            return false;
        }
    }
}
