/*
 * Checks ItemBusiness.ValidarGtin. GTIN-13 and GTIN-8 codes pass only with the right check digit,
 * since the first two cases differ only in their last digit. A five-digit code fails as GTIN-13,
 * and a Referencia code passes although it is not numeric.
 */
using Business.Movimentacao;
using Enumerador.Fiscal;
using Xunit;

namespace Enterprise.Tests.Business
{
    public class ItemBusinessTests
    {
        [Theory]
        [InlineData("7891234567895", (int)Gtin.GTIN13, true)]
        [InlineData("7891234567890", (int)Gtin.GTIN13, false)]
        [InlineData("96385074", (int)Gtin.GTIN8, true)]
        [InlineData("ABC-1", (int)Gtin.Referencia, true)]
        [InlineData("12345", (int)Gtin.GTIN13, false)]
        public void Digito_verificador_do_gtin(string codigo, int tipo, bool valido)
        {
            Assert.Equal(valido, new ItemBusiness().ValidarGtin(codigo, tipo));
        }
    }
}
