/*
 * Checks that setting Setor.InclusaoFormatado parses the text day first even under a month-first
 * culture, with the thread culture restored in finally.
 */
using System;
using System.Globalization;
using System.Threading;
using Models.Estoque;
using Xunit;

namespace Enterprise.Tests.Models
{
    public class SetorTests
    {
        [Fact]
        public void InclusaoFormatado_le_dia_primeiro_em_cultura_mes_primeiro()
        {
            var cultura = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                // Day 13 cannot be a month, so en-US parsing of this text would not give 13 March.
                var setor = new Setor { InclusaoFormatado = "13/03/2024 14:07:09" };

                Assert.Equal(new DateTime(2024, 3, 13, 14, 7, 9), setor.Inclusao);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultura;
            }
        }
    }
}
