/*
 * Checks Data's helpers: next business day, hour windows that cross midnight, month bounds, and
 * minutes written as days.
 */
using System;
using Infra.Resource;
using Xunit;

namespace Enterprise.Tests.Infra
{
    public class DataTests
    {
        [Fact]
        public void ProximoDiaUtil_salta_o_fim_de_semana()
        {
            // A Friday gives the Monday after it, passing over the weekend, and a Monday gives the
            // next day.
            Assert.Equal(new DateTime(2026, 12, 14), Data.ObterProximoDiaUtil(new DateTime(2026, 12, 11)));
            Assert.Equal(new DateTime(2026, 12, 15), Data.ObterProximoDiaUtil(new DateTime(2026, 12, 14)));
        }

        [Fact]
        public void Intervalo_de_horas_vira_a_meia_noite_e_sem_limites_e_falso()
        {
            var hoje = DateTime.Today;
            // 22:00 to 06:00 wraps past midnight, so 23:00 is inside and noon outside. A null
            // start gives false.
            Assert.True(Data.VerificaHoraDentroDeIntervalor(hoje.AddHours(23), new TimeSpan(22, 0, 0), new TimeSpan(6, 0, 0)));
            Assert.False(Data.VerificaHoraDentroDeIntervalor(hoje.AddHours(12), new TimeSpan(22, 0, 0), new TimeSpan(6, 0, 0)));
            Assert.False(Data.VerificaHoraDentroDeIntervalor(hoje.AddHours(12), null, new TimeSpan(6, 0, 0)));
        }

        [Fact]
        public void Primeiro_e_ultimo_dia_do_mes()
        {
            // In a leap year, February's last day is the 29th.
            Assert.Equal(new DateTime(2024, 2, 1), Data.ObterPrimeiroDiaMes(new DateTime(2024, 2, 17)).Date);
            Assert.Equal(new DateTime(2024, 2, 29), Data.ObterUltimoDiaMes(new DateTime(2024, 2, 17)).Date);
        }

        [Fact]
        public void Minutos_de_dias_inteiros_nao_repetem_as_horas()
        {
            // 2880 minutes are exactly two days, so no hours follow and the text ends in two
            // spaces.
            Assert.Equal("2 dia(s)  ", Data.TempoMinutosParaHoras(2880));
        }
    }
}
