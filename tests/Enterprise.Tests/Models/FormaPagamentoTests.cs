/*
 * Checks that OperacaoTipoNome gives an empty string when OperacaoTipo is null and "Crédito" for
 * the credit operation.
 */
using Enumerador.Financeiro;
using Models.Financeiro;
using Xunit;

namespace Enterprise.Tests.Models
{
    public class FormaPagamentoTests
    {
        [Fact]
        public void OperacaoTipoNome_vazio_sem_operacao()
        {
            Assert.Equal("", new FormaPagamento { OperacaoTipo = null }.OperacaoTipoNome);
            Assert.Equal("Crédito", new FormaPagamento { OperacaoTipo = (byte)FormaPagamentoOperacao.Credito }.OperacaoTipoNome);
        }
    }
}
