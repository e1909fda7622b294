using System;
using System.Collections.Generic;
using Models;
using Repository.Financeiro;
using ViewModels.Financeiro;
using ViewModels.Integration;
using Xunit;

namespace Enterprise.Tests.Repository.Financeiro
{
    public class ConciliacaoFinanceiraRepositoryTests
    {
        private static BoaVistaViewModelPagamento Pagamento(string rede, string produto, string nsu)
        {
            return new BoaVistaViewModelPagamento
            {
                rede = rede, produto = produto, nsu = nsu, autorizacao = "A" + nsu,
                dataVenda = new DateTime(2026, 3, 10), horaVenda = "10:30:00", dataPagamento = new DateTime(2026, 4, 9),
                valorBruto = 100m, valorAdministracao = 2.5m, valorPago = 97.5m, parcela = 1
            };
        }

        [Fact]
        public void ImportarBoaVistaDados_deixa_fora_a_rede_233_e_marca_debito_so_no_produto_D()
        {
            var repositorio = new ConciliacaoFinanceiraRepository(new EntitiesContext("Data Source=sem-banco"));
            var dados = new List<ConciliacaoFinanceiraArquivoViewModel>();

            repositorio.ImportarBoaVistaDados(new List<BoaVistaViewModelPagamento>
            {
                Pagamento("001", "D", "1"),
                Pagamento("233", "D", "2"),
                Pagamento("001", "C", "3"),
            }, ref dados);

            Assert.Equal(new[] { "1", "3" }, dados.ConvertAll(d => d.NSU));
            Assert.Equal("Débito", dados[0].Natureza);
            Assert.Equal("Crédito", dados[1].Natureza);
            Assert.Equal(97.5m, dados[0].ValorLiquido);
            Assert.Equal(new DateTime(2026, 4, 9), dados[0].DataCredito);
        }
    }
}
