using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading;
using Infra.Resource;
using Infra.Security;
using Models;
using Models.Pdv;
using Repository;
using Sincronizador.Views;
using Xunit;

namespace Enterprise.Tests.Sincronizador
{
    /// <summary>The forms' steps that run without a window, on the tests' database.</summary>
    [Collection("TillDatabase")]
    public class FormulariosTests
    {
        public FormulariosTests(Enterprise.Tests.TillDatabase.EntitiesDatabase database) { }

        [Fact]
        public void Primeira_configuracao_grava_a_unica_linha_de_Parametro_que_o_Load_decodifica()
        {
            var empresa = Guid.NewGuid();
            var estabelecimento = Guid.NewGuid();
            using (var context = new EntitiesContext())
            {
                context.Parametro.RemoveRange(context.Parametro.ToList());
                context.SaveChanges();
            }

            using (var context = new EntitiesContext())
                FormConfiguracao.Salvar(context, "x", "y", "z", "antigo@loja", "antiga");
            using (var context = new EntitiesContext())
                FormConfiguracao.Salvar(context, Cryptography.Codificar(empresa.ToString()), Cryptography.Codificar(estabelecimento.ToString()),
                    Cryptography.Codificar("http://localhost/api"), "caixa@loja", "s3nha");

            using (var context = new EntitiesContext())
            {
                var parametro = context.Parametro.Single();
                // What Principal_Load and login read back.
                Assert.Equal(empresa, Guid.Parse(Cryptography.Decodificar(parametro.EmpresaHash)));
                Assert.Equal(estabelecimento, Guid.Parse(Cryptography.Decodificar(parametro.EstabelecimentoHash)));
                Assert.Equal("http://localhost/api", Cryptography.Decodificar(parametro.EnderecoHash));
                Assert.Equal("caixa@loja", parametro.UsuarioEmail);
                Assert.NotEqual("s3nha", parametro.UsuarioSenha);
                Assert.Equal("s3nha", Cryptography.Decodificar(parametro.UsuarioSenha));
            }
        }

        [Fact]
        public void Atualizar_banco_de_dados_mostra_o_resultado_do_repositorio()
        {
            using (var geral = new UnitOfWork())
            {
                var resultado = geral.InstrucoesRepository.AtualizarBancoDeDados(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString);
                Assert.Equal("O banco de dados já está atualizado", FormAtualizarBancoDados.TextoResultado(resultado));
            }
            Assert.Equal("Banco de dados atualizado para a versão 42", FormAtualizarBancoDados.TextoResultado(new GenericSimpleResult { Success = true, Message = "42" }));
            Assert.Equal("falhou", FormAtualizarBancoDados.TextoResultado(new GenericSimpleResult { Message = "falhou" }));
        }

        [Fact]
        public void Logs_do_periodo_sao_os_dos_dias_pedidos_numa_cultura_que_le_o_mes_primeiro()
        {
            var marca = Guid.NewGuid().ToString();
            var dia = new DateTime(2031, 3, 5, 15, 0, 0);
            using (var context = new EntitiesContext())
            {
                context.SincronizadorLog.Add(new SincronizadorLog { Mensagem = marca, Inclusao = dia, Edicao = dia, EmpresaID = 1, EstabelecimentoID = 1 });
                context.SaveChanges();
            }

            var cultura = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            try
            {
                // What FormLogs lists for the period from 5 to 5 March.
                using (var geral = new UnitOfWork())
                    Assert.Contains(geral.SincronizadorLogRepository.ObterTodosPeriodoInclusao(dia.Date, dia.Date), x => x.Mensagem == marca);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultura;
            }
        }
    }
}
