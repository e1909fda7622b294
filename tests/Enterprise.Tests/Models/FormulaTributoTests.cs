/*
 * Checks FormulaTributo.Validate on the rule that an ICMS formula needs exactly one principal
 * CFOP, comparing the exact error list.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Enumerador.Fiscal;
using Models.Fiscal;
using Xunit;

namespace Enterprise.Tests.Models
{
    public class FormulaTributoTests
    {
        /// <summary>
        /// Zero or two principals give the matching error for ICMS. One principal passes. An ISS
        /// formula with none passes, so the rule applies only to ICMS among these rows.
        /// </summary>
        [Theory]
        [InlineData(TributoTipo.ICMS, 0, "Tem que ter um Principal nos CFOP's")]
        [InlineData(TributoTipo.ICMS, 2, "Existe mais de um Principal nos CFOP's")]
        [InlineData(TributoTipo.ICMS, 1, null)]
        [InlineData(TributoTipo.ISS, 0, null)]
        public void Validate_formula_de_ICMS_com_um_CFOP_principal(TributoTipo tipoTributo, int principais, string erro)
        {
            var formula = new FormulaTributo { TipoTributo = (byte)tipoTributo };
            // A non-principal CFOP is always present, so the zero-principal row still has a CFOP
            // list to check.
            formula.FormulaTributoCFOP.Add(new FormulaTributoCFOP { CFOPID = 1 });
            for (var i = 0; i < principais; i++)
                formula.FormulaTributoCFOP.Add(new FormulaTributoCFOP { CFOPID = 2 + i, Principal = true });

            var erros = formula.Validate(new ValidationContext(formula)).Select(r => r.ErrorMessage).ToList();

            if (erro == null)
                Assert.Empty(erros);
            else
                Assert.Equal(new[] { erro }, erros);
        }
    }
}
