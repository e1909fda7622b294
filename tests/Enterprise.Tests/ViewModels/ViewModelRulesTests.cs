/*
 * Exercises three view-model rules with fixed inputs: reading a returned object's result list,
 * classifying a cash count against the expected amount, and summing account movements into a
 * balance. Each test builds its object with an initializer and asserts on a computed value, so no
 * state is shared between tests.
 */
using System.Collections.Generic;
using Enumerador.Financeiro;
using ViewModels.Delphi;
using ViewModels.Financeiro;
using ViewModels.Movimentacao;
using Xunit;

namespace Enterprise.Tests.ViewModels
{
    public class ViewModelRulesTests
    {
        [Fact]
        public void DelphiRetorno_le_o_primeiro_resultado_e_204_sem_resultado()
        {
            var obj = new RetornoObject
            {
                result = new List<RetornoObjectResult>
                {
                    new RetornoObjectResult { fields = new RetornoObjectFields { FCodigo = 200, FDescricao = "ok", FTexto = "PDF" } },
                    new RetornoObjectResult { fields = new RetornoObjectFields { FCodigo = 500 } }
                }
            };
            // Only the first entry is read, so the second entry's 500 code has no effect.
            var retorno = DelphiRetorno.GetReturn(obj);
            Assert.Equal(200, retorno.Codigo);
            Assert.Equal("PDF", retorno.Texto);
            // A RetornoObject without results gives code 204.
            Assert.Equal(204, DelphiRetorno.GetReturn(new RetornoObject()).Codigo);
        }

        [Theory]
        [InlineData(100, 0, 120, ConferenciaCaixaValorSituacao.Passando)]
        [InlineData(100, 0, 80, ConferenciaCaixaValorSituacao.Faltando)]
        [InlineData(60, 40, 100, ConferenciaCaixaValorSituacao.OK)]
        public void Conferencia_de_caixa_compara_o_informado_com_o_esperado(double conclusao, double inicio, double informado, ConferenciaCaixaValorSituacao esperado)
        {
            var conferencia = new ConferenciaValorViewModel { ValorConclusao = (decimal)conclusao, ValorInicio = (decimal)inicio, ValorInformado = (decimal)informado };
            // An informed amount above the expected one is Passando and one below is Faltando. In
            // the last case, 60 + 40 matches the informed 100, giving OK.
            Assert.Equal((byte)esperado, conferencia.Situacao);
        }

        [Fact]
        public void FluxoCaixa_detalhado_soma_os_movimentos_da_conta_ao_saldo_inicial()
        {
            var conta = new FluxoCaixaDetalhadoContaFinanceiraViewModel
            {
                SaldoInicial = 1000m, ContasReceber = 500m, ContasPagar = 300m, EstornoPagar = 20m, EstornoReceber = 50m,
                TransferenciaRecebida = 300m, TransferenciaTransferida = 120m
            };
            // 1000 + 500 - 300 + 20 - 50 + 300 - 120 = 1350, so a payable reversal adds back and a
            // receivable reversal subtracts.
            Assert.Equal(1350m, conta.Saldo);
        }
    }
}
