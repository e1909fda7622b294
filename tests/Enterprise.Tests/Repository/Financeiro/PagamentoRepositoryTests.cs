using System.Collections.Generic;
using Models;
using Models.Financeiro;
using Repository.Financeiro;
using Xunit;

namespace Enterprise.Tests.Repository.Financeiro
{
    public class PagamentoRepositoryTests
    {
        [Fact]
        public void RatearPagamento_completa_cada_rateio_em_ordem_e_deixa_o_resto_no_seguinte()
        {
            var rateios = new List<ContaRateio>
            {
                new ContaRateio { Valor = 100m, ValorPago = 40m },
                new ContaRateio { Valor = 30m, ValorPago = 30m },
                new ContaRateio { Valor = 80m },
                new ContaRateio { Valor = 50m },
                new ContaRateio { Valor = 20m },
            };

            new PagamentoRepository(new EntitiesContext("Data Source=sem-banco")).RatearPagamento(ref rateios, 150m);

            Assert.Equal(new[] { 100m, 30m, 80m, 10m, 0m }, rateios.ConvertAll(r => r.ValorPago));
        }
    }
}
