/*
 * Checks PromocaoBusiness.ValidaDiaDaSemanaEHorario on a promotion whose seven days share one
 * 10:00 to 14:00 window, each test pairing a day flag with an hour taken today.
 */
using Business.Movimentacao;
using Models.Movimentacao;
using System;
using Xunit;

namespace Enterprise.Tests.Business
{
    public class PromocaoBusinessTests
    {
        /// <summary>
        /// All seven days get the same flag and window, so the result depends only on the flag and
        /// the hour, whatever weekday the test runs on.
        /// </summary>
        private static Promocao PromocaoDas10As14(bool diasMarcados)
        {
            var inicio = TimeSpan.FromHours(10);
            var fim = TimeSpan.FromHours(14);
            return new Promocao
            {
                Domingo = diasMarcados, DomingoInicio = inicio, DomingoFim = fim,
                SegundaFeira = diasMarcados, SegundaFeiraInicio = inicio, SegundaFeiraFim = fim,
                TercaFeira = diasMarcados, TercaFeiraInicio = inicio, TercaFeiraFim = fim,
                QuartaFeira = diasMarcados, QuartaFeiraInicio = inicio, QuartaFeiraFim = fim,
                QuintaFeira = diasMarcados, QuintaFeiraInicio = inicio, QuintaFeiraFim = fim,
                SextaFeira = diasMarcados, SextaFeiraInicio = inicio, SextaFeiraFim = fim,
                Sabado = diasMarcados, SabadoInicio = inicio, SabadoFim = fim,
            };
        }

        /// <summary>
        /// Noon on marked days passes, 15:00 is past the 14:00 end, and noon on unmarked days fails
        /// although the hour fits.
        /// </summary>
        [Theory]
        [InlineData(true, 12, true)]
        [InlineData(true, 15, false)]
        [InlineData(false, 12, false)]
        public void Dia_marcado_e_horario_dentro_da_janela(bool diasMarcados, int hora, bool valida)
        {
            // The window is anchored on today, so the checked time is taken today.
            var data = DateTime.Today.AddHours(hora);

            Assert.Equal(valida, PromocaoBusiness.ValidaDiaDaSemanaEHorario(data, PromocaoDas10As14(diasMarcados)));
        }
    }
}
