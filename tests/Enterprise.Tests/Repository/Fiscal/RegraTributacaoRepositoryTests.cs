/*
 * Unit tests of the static RegraTributacaoRepository.GetICMS, which reads an NF-e ICMS group
 * object into one result holding origin, CST, value and substitution fields. No database is
 * involved, so the class needs no collection or fixture.
 */
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos;
using Repository.Fiscal;
using Xunit;

namespace Enterprise.Tests.Repository.Fiscal
{
    public class RegraTributacaoRepositoryTests
    {
        /// <summary>
        /// A bare subclass of ICMS00. The last test shows that GetICMS does not read it as an
        /// ICMS00 group.
        /// </summary>
        private class ICMS00Derivado : ICMS00 { }

        [Fact]
        public void GetICMS_le_o_grupo_com_substituicao_do_ICMS10()
        {
            var icms = RegraTributacaoRepository.GetICMS(new ICMS10
            {
                orig = OrigemMercadoria.OmEstrangeiraImportacaoDireta, CST = Csticms.Cst10,
                vBC = 100m, pICMS = 18m, vICMS = 18m, vBCST = 150m, pICMSST = 18m, vICMSST = 9m, pMVAST = 50m
            });

            // Origem holds the numeric value of the origin enum member, which here is 1.
            Assert.Equal(1, icms.Origem);
            Assert.Equal("10", icms.CST);
            Assert.Equal(18m, icms.Valor);
            Assert.Equal(150m, icms.BaseCalculoST);
            Assert.Equal(9m, icms.ValorST);
            Assert.Equal(50m, icms.MvaSTPercentual);
        }

        [Fact]
        public void GetICMS_valores_ausentes_do_simples_900_ficam_zero()
        {
            // Only vBCST is set. The substitution value and percentage are left null and come back
            // as 0.
            var icms = RegraTributacaoRepository.GetICMS(new ICMSSN900 { orig = OrigemMercadoria.OmNacional, vBCST = 80m });

            Assert.Equal(80m, icms.BaseCalculoST);
            Assert.Equal(0m, icms.ValorST);
            Assert.Equal(0m, icms.PercentualST);
        }

        [Fact]
        public void GetICMS_tipo_derivado_cai_no_padrao_e_nulo_devolve_vazio()
        {
            var derivado = RegraTributacaoRepository.GetICMS(new ICMS00Derivado { CST = Csticms.Cst00, vICMS = 5m });
            var nulo = RegraTributacaoRepository.GetICMS(null);

            // The derived group gives CST "000" and a zero value, not the 5 it was built with. A
            // null group gives a result whose CST is null rather than an exception.
            Assert.Equal("000", derivado.CST);
            Assert.Equal(0m, derivado.Valor);
            Assert.Null(nulo.CST);
        }
    }
}
