/*
 * Runs two static helpers of ModeloDocumentoRepository on plain objects: tag extraction from
 * template text, and replacement of the store's registration tags; no database is used, so the
 * class is outside the database collection.
 */
using System.Collections.Generic;
using Models.dbo;
using Models.Seguranca;
using Repository.Crm;
using Xunit;

namespace Enterprise.Tests.Repository.Crm
{
    public class ModeloDocumentoRepositoryTests
    {
        [Fact]
        public void Le_as_marcas_entre_pares_de_cerquilhas_e_ignora_a_aberta_no_fim()
        {
            // Only tags closed by a second pair of ## are expected; the trailing ##DATA has no
            // closing pair and is dropped.
            var tags = ModeloDocumentoRepository.LerTags("Prezado ##NOME##, contrato ##NUMERO## em ##DATA");

            Assert.Equal(new List<string> { "##NOME##", "##NUMERO##" }, tags);
        }

        [Fact]
        public void Inscricao_estadual_e_municipal_vao_cada_uma_para_a_sua_marca()
        {
            var estabelecimento = new Estabelecimento { Nome = "Loja", IE = "110042490114", IM = "4455" };
            var usuario = new Usuario { Estabelecimento = estabelecimento, Empresa = new Empresa() };

            Assert.Equal("IE 110042490114 IM 4455", ModeloDocumentoRepository.SubstituirDadosEmpresa("IE ##IE## IM ##IM##", usuario));
        }
    }
}
