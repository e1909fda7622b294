/*
 * Checks DownloadService.TemVersaoNova, which says whether a download's code is newer than the
 * installed version.
 */
using Integration.Gerenciador;
using Models.Configuracao;
using Xunit;

namespace Enterprise.Tests.Integration
{
    public class DownloadServiceTests
    {
        // The published code reads "menor-intermediaria-maior[-revisao]", the installed version
        // "maior.intermediaria.menor[.revisao]".
        [Theory]
        [InlineData("0-0-2", "1.9.9", true)]
        [InlineData("9-9-1", "1.9.9", false)]
        [InlineData("0-1-1", "1.0.0", true)]
        [InlineData("0-5-0", "1.0.0", false)]
        [InlineData("0-0-1-5", "1.0.0.4", true)]
        [InlineData("0-0-1-4", "1.0.0.4", false)]
        public void Versao_nova_por_partes(string codigo, string versaoAtual, bool temNova)
        {
            // "0-0-2" reads as 2.0.0, which is above 1.9.9. "9-9-1" is 1.9.9, which is equal and
            // so not newer. "0-5-0" is 0.5.0, which is below 1.0.0.
            Assert.Equal(temNova, new DownloadService().TemVersaoNova(new Download { Codigo = codigo }, versaoAtual));
        }
    }
}
