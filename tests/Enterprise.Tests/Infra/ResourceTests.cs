/*
 * Checks small Infra helpers: InnerException's choice of message, Monetario's rounding up,
 * GetConexao's database swap, and AtivarConta reading its template before it sends.
 */
using System;
using System.IO;
using Infra.Information;
using Infra.Resource;
using Xunit;

namespace Enterprise.Tests.Infra
{
    public class ResourceTests
    {
        [Fact]
        public void InnerException_traz_a_mensagem_mais_interna_e_mantem_a_de_atencao()
        {
            var ex = new Exception("externa", new Exception("meio", new Exception("interna")));
            Assert.Equal("interna", InnerException.Exception(ex));
            // A message starting with "Atenção" is kept, and its inner exception is not followed.
            Assert.Equal("Atenção: pare", InnerException.Exception(new Exception("Atenção: pare", new Exception("x"))));
            // Entity Framework's generic validation message is skipped, and the outer message is
            // returned.
            var validacao = new Exception("externa", new Exception("Validation failed for one or more entities. See 'EntityValidationErrors' property for more details."));
            Assert.Equal("externa", InnerException.Exception(validacao));
        }

        /// <summary>
        /// Rounds toward positive infinity: 2.1 and 2.5 give 3, 2 stays 2, and -2.7 gives -2.
        /// </summary>
        [Theory]
        [InlineData(2.1, 3)]
        [InlineData(2.5, 3)]
        [InlineData(2.0, 2)]
        [InlineData(-2.7, -2)]
        public void ToIntRoundUp_arredonda_para_cima(double valor, int esperado)
        {
            Assert.Equal(esperado, Monetario.ToIntRoundUp((decimal)valor));
        }

        [Fact]
        public void GetConexao_troca_o_banco_ou_usa_a_conexao_inteira()
        {
            // A bare name replaces the Database value, while a full connection string is returned
            // as given.
            Assert.Equal("Server=x;Database=B;User Id=u", Configuracao.GetConexao("Server=x;Database=A;User Id=u", "B"));
            Assert.Equal("Server=y;Database=C", Configuracao.GetConexao("Server=x;Database=A", "Server=y;Database=C"));
        }

        [Fact]
        public void AtivarConta_le_o_modelo_da_pasta_do_programa_e_chega_ao_envio()
        {
            // The template is read from a Templates folder beside the binaries, so the test writes
            // one there and deletes it after.
            var pasta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates");
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, "AtivarConta.txt"), "<p>{{email}}</p><a href='{{linkativacao}}'>Ativar</a>");
            try
            {
                // Nothing listens on 127.0.0.1:25, so the send fails, but only once the template was read.
                var erro = Assert.Throws<Exception>(() => Email.AtivarConta("loja@exemplo.com", "cliente@exemplo.com", "", "senha", "127.0.0.1", "Loja", "http://ativar"));
                // The failed send reaches the caller as an Exception whose message names
                // SmtpException.
                Assert.Contains("SmtpException", erro.Message);
            }
            finally
            {
                Directory.Delete(pasta, true);
            }
        }
    }
}
