/*
 * Checks that the fiscal batch records write their fields at the exact width of the layout.
 */
using Models.Fiscal;
using Xunit;

namespace Enterprise.Tests.Models
{
    public class RegistroBaseTests
    {
        [Fact]
        public void Campos_do_lote_saem_com_a_largura_exata_do_layout()
        {
            var trailer = new NFS_Registro_Tipo_9 { NumeroLinhas = "4" };

            Assert.Equal("90000004\r", trailer.ToString());
            // 12.50 at width 15 gives 1250 left-padded with zeros: the cents are kept and there is
            // no decimal point.
            Assert.Equal("000000000001250", trailer.FillWithZero(12.50m, 15));
            Assert.Equal("ab   ", new NFS_Registro().FillWithBlanck("ab", 5));
        }
    }
}
