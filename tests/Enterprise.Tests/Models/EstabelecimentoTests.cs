/*
 * Checks how Estabelecimento builds its full CNPJ from the company's base plus its own branch
 * part, and when it uses its own CNPJ instead.
 */
using Models.dbo;
using Xunit;

namespace Enterprise.Tests.Models
{
    public class EstabelecimentoTests
    {
        [Fact]
        public void CNPJCompleto_junta_a_raiz_da_empresa_e_a_filial()
        {
            var estabelecimento = new Estabelecimento
            {
                CNPJ = "0001-90",
                Empresa = new Empresa { MultiEmpresa = false, CNPJBase = "12.345.678" }
            };

            // "12.345.678" + "/" + "0001-90" gives the masked form; the unmasked form keeps only
            // the fourteen digits.
            Assert.Equal("12.345.678/0001-90", estabelecimento.CNPJCompleto);
            Assert.Equal("12345678000190", estabelecimento.CNPJCompletoSemMascara);
        }

        [Fact]
        public void CNPJCompleto_de_multiempresa_e_o_proprio_CNPJ()
        {
            var estabelecimento = new Estabelecimento
            {
                CNPJ = "12.345.678/0002-71",
                Empresa = new Empresa { MultiEmpresa = true, CNPJBase = "-" }
            };

            // When the company is multi-company, the placeholder CNPJBase "-" is not used, and the
            // establishment's own full CNPJ comes back unchanged.
            Assert.Equal("12.345.678/0002-71", estabelecimento.CNPJCompleto);
        }
    }
}
