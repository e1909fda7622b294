/*
 * Checks that RegraTributacao.Validate gives exactly one error, the required-operation message,
 * when OperacaoID is zero, and no error when it is 4.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Models.Fiscal;
using Xunit;

namespace Enterprise.Tests.Models
{
    public class RegraTributacaoTests
    {
        [Fact]
        public void Validate_recusa_operacao_zero()
        {
            var semOperacao = new RegraTributacao { OperacaoID = 0 };
            var comOperacao = new RegraTributacao { OperacaoID = 4 };

            Assert.Equal("Campo Operação obrigatório", semOperacao.Validate(new ValidationContext(semOperacao)).Single().ErrorMessage);
            Assert.Empty(comOperacao.Validate(new ValidationContext(comOperacao)));
        }
    }
}
