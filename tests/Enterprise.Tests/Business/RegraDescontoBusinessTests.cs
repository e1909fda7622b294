/*
 * Exercises RegraDescontoBusiness on a rule with a single table row for movement type 1 and totals
 * from 100 to 500. ValidaRegra picks the row by type and total and returns the discount in a
 * result with Success and Message. Validacao checks that the rule has rows and leaves the rule and
 * its row with non-empty GUIDs.
 */
using Business.Movimentacao;
using Models.Movimentacao;
using System;
using System.Linq;
using Xunit;

namespace Enterprise.Tests.Business
{
    public class RegraDescontoBusinessTests
    {
        /// <summary>
        /// As the tests below read the result, Tipo 0 makes Valor a percentage and Tipo 1 a fixed
        /// amount.
        /// </summary>
        private static RegraDesconto Regra(byte tipo, decimal valor)
        {
            var regra = new RegraDesconto { Nome = "Faixa" };
            regra.RegraDescontoTabela.Add(new RegraDescontoTabela { MovimentoTipo = 1, De = 100m, Ate = 500m, Tipo = tipo, Valor = valor });
            return regra;
        }

        [Fact]
        public void Percentual_sobre_o_total_arredondado()
        {
            // 10% of 333.33 is 33.333, which is expected as 33.33. The percentage is also the
            // maximum percentage, and the maximum value stays 0.
            var result = RegraDescontoBusiness.ValidaRegra(Regra(0, 10m), 1, 333.33m);

            Assert.True(result.Success);
            Assert.Equal(33.33m, result.Result.Desconto);
            Assert.Equal(10m, result.Result.DescontoMaximoPercentual);
            Assert.Equal(0m, result.Result.DescontoMaximoValor);
        }

        [Fact]
        public void Valor_fixo_ignora_o_total()
        {
            // A fixed 15 is the discount on a total of 250 and also the maximum value.
            var result = RegraDescontoBusiness.ValidaRegra(Regra(1, 15m), 1, 250m);

            Assert.True(result.Success);
            Assert.Equal(15m, result.Result.Desconto);
            Assert.Equal(15m, result.Result.DescontoMaximoValor);
        }

        /// <summary>
        /// Both ends, 100 and 500, match. A cent beyond either end, or movement type 2, finds no
        /// row, and the message starts with the not-found text.
        /// </summary>
        [Theory]
        [InlineData(1, 100, true)]
        [InlineData(1, 500, true)]
        [InlineData(1, 99.99, false)]
        [InlineData(1, 500.01, false)]
        [InlineData(2, 250, false)]
        public void Faixa_inclusiva_por_tipo_de_movimento(byte modalidade, double total, bool encontra)
        {
            var result = RegraDescontoBusiness.ValidaRegra(Regra(0, 10m), modalidade, (decimal)total);

            Assert.Equal(encontra, result.Success);
            if (!encontra)
            {
                Assert.StartsWith("Tabela não encontrada", result.Message);
            }
        }

        [Fact]
        public void Parametro_zero_e_recusado()
        {
            // A zero Valor is refused with its own message rather than giving a zero discount.
            var result = RegraDescontoBusiness.ValidaRegra(Regra(0, 0m), 1, 250m);

            Assert.False(result.Success);
            Assert.Equal("Parametro não pode ser zero na tabela da regra", result.Message);
        }

        [Fact]
        public void Validacao_exige_tabela_e_carimba_linhas_novas()
        {
            var semTabela = new RegraDesconto { Nome = "Sem tabela" };
            Assert.Equal("Nenhuma regra de tabela configurada", RegraDescontoBusiness.Validacao(semTabela).Message);

            var regra = Regra(0, 10m);
            var result = RegraDescontoBusiness.Validacao(regra);

            Assert.True(result.Success);
            Assert.NotEqual(Guid.Empty, regra.GUID);
            Assert.NotEqual(Guid.Empty, regra.RegraDescontoTabela.Single().GUID);
        }
    }
}
