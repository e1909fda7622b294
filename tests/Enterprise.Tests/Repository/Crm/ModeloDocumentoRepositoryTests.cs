using System.Collections.Generic;
using Repository.Crm;
using Xunit;

namespace Enterprise.Tests.Repository.Crm
{
    public class ModeloDocumentoRepositoryTests
    {
        [Fact]
        public void Le_as_marcas_entre_pares_de_cerquilhas_e_ignora_a_aberta_no_fim()
        {
            var tags = ModeloDocumentoRepository.LerTags("Prezado ##NOME##, contrato ##NUMERO## em ##DATA");

            Assert.Equal(new List<string> { "##NOME##", "##NUMERO##" }, tags);
        }
    }
}
