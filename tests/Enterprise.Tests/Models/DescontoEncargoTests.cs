/*
 * Checks DescontoEncargo.Validate through a ValidationContext, comparing the exact list of error
 * messages for combinations of end date and reference values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Models.Financeiro;
using Xunit;

namespace Enterprise.Tests.Models
{
    public class DescontoEncargoTests
    {
        /// <summary>
        /// A missing end date with both references at 0 fails for lack of values. An end one day
        /// before the start fails on the dates. An end equal to the start is accepted when one
        /// reference is set.
        /// </summary>
        [Theory]
        [InlineData(null, 0, 0, "Pelo menos um dos campos de Juros e Multa ou Descontos deve ser preenchido")]
        [InlineData(-1, 0, 5, "Campo Fim não pode ser menor que campo Inicio")]
        [InlineData(null, 0, 5, null)]
        [InlineData(0, 1, 0, null)]
        public void Validate_pede_fim_apos_inicio_e_um_valor_de_referencia(int? fimDias, int multa, int descontoAntecipacao, string erro)
        {
            var inicio = new DateTime(2026, 1, 10);
            var regra = new DescontoEncargo
            {
                Nome = "Padrão",
                Inicio = inicio,
                Fim = fimDias.HasValue ? inicio.AddDays(fimDias.Value) : (DateTime?)null,
                MultaReferencia = multa,
                DescontoAntecipacaoReferencia = descontoAntecipacao
            };

            var erros = regra.Validate(new ValidationContext(regra)).Select(r => r.ErrorMessage).ToList();

            // When an error is expected it must be the only one, so each row triggers just a
            // single rule.
            if (erro == null)
                Assert.Empty(erros);
            else
                Assert.Equal(new[] { erro }, erros);
        }
    }
}
