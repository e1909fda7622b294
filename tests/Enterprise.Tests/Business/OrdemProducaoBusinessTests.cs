/*
 * Tests OrdemProducaoBusiness.ValidaDadosParaSalvar on a Normal-model production order. Its header
 * fields are filled and it has one product item planned at 10, but its only raw material is
 * planned at 0. Saving is refused with the message that at least one raw material is required, so
 * a raw material with zero quantity does not count.
 */
using Feature.Business.Manufatura;
using Models.Manufatura;
using Xunit;

namespace Enterprise.Tests.Business
{
    public class OrdemProducaoBusinessTests
    {
        [Fact]
        public void Materia_prima_so_com_quantidade_zero_nao_conta()
        {
            var ordem = new OrdemProducao
            {
                EstabelecimentoID = 1, ManufaturaAreaID = 1, ManufaturaPrioridadeID = 1, ColaboradorID = 1,
                EmissaoData = "01/12/2026", EmissaoHora = "08:00", InicioData = "01/12/2026", InicioHora = "08:00",
                PrevisaoConclusaoData = "02/12/2026", PrevisaoConclusaoHora = "08:00"
            };
            ordem.OrdemProducaoItem.Add(new OrdemProducaoItem { ItemID = 1, SetorID = 1, QdePlanejada = 10 });
            ordem.OrdemProducaoMateriaPrima.Add(new OrdemProducaoMateriaPrima { ItemID = 2, SetorID = 1, QdePlanejada = 0 });

            var resultado = OrdemProducaoBusiness.ValidaDadosParaSalvar(ordem, (byte)global::Enumerador.Manufatura.OrdemProducaoModelo.Normal);

            Assert.False(resultado.Success);
            Assert.Equal("Obrigatório no mínimo uma matéria prima", resultado.Message);
        }
    }
}
