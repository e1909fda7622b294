/*
 * Checks that Atualiza puts a reversed date range back in order, widens it to whole days and drops
 * repeated establishment ids while keeping their first-seen order.
 */
using System;
using System.Collections.Generic;
using ViewModels.dbo;
using Xunit;

namespace Enterprise.Tests.ViewModels
{
    public class MeuLanroViaFiltroTests
    {
        [Fact]
        public void Atualiza_poe_o_periodo_em_ordem_com_dias_inteiros_e_estabelecimentos_unicos()
        {
            var filtro = new MeuLanroViaFiltroViewModel
            {
                Inicio = new DateTime(2024, 5, 10, 14, 0, 0),
                Fim = new DateTime(2024, 5, 1),
                Estabelecimentos = new List<long> { 3, 1, 3 }
            };

            filtro.Atualiza();

            Assert.Equal("2024-05-01 00:00:00", filtro.InicioDataFormatado);
            // The 14:00 time on the later date is discarded, and the end moves to the last second
            // of that day.
            Assert.Equal("2024-05-10 23:59:59", filtro.FimDataFormatado);
            Assert.Equal(new List<long> { 3, 1 }, filtro.Estabelecimentos);
        }
    }
}
