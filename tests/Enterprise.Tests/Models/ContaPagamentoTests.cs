/*
 * Checks that each ContaPagamento situation maps to its own style name through SituacaoCor.
 */
using Enumerador.Financeiro;
using Models.Financeiro;
using Xunit;

namespace Enterprise.Tests.Models
{
    public class ContaPagamentoTests
    {
        [Theory]
        [InlineData(ContaPagamentoSituacao.Aberto, "info")]
        [InlineData(ContaPagamentoSituacao.Cheque, "warning")]
        [InlineData(ContaPagamentoSituacao.Rateado, "navy")]
        [InlineData(ContaPagamentoSituacao.RateioComissao, "primary")]
        [InlineData(ContaPagamentoSituacao.Compensado, "nowrap")]
        [InlineData(ContaPagamentoSituacao.Pago, "success")]
        public void SituacaoCor_segue_a_situacao(ContaPagamentoSituacao situacao, string cor)
        {
            // SituacaoCor is read from the byte Situacao, so the enum is cast before being
            // assigned.
            Assert.Equal(cor, new ContaPagamento { Situacao = (byte)situacao }.SituacaoCor);
        }
    }
}
