using System.Configuration;
using System.Linq;
using Models.Gerencia;
using Repository;
using ViewModels.PDV;
using Xunit;

namespace Enterprise.Tests.TillDatabase
{
    /// <summary>
    /// The till's schema version and its update, as the program reaches them (UnitOfWork.InstrucoesRepository).
    /// The scripts themselves run on a SqlConnection (SQL Server), which is not here: a run that would apply
    /// them stops there and reports it. Changes to Gerencia.Instrucoes stay in a transaction that is rolled back.
    /// </summary>
    [Collection("TillDatabase")]
    public class InstrucoesRepositoryTests
    {
        public InstrucoesRepositoryTests(EntitiesDatabase database) { }

        static readonly string Conexao = ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString;

        [Fact]
        public void A_versao_e_a_maior_registrada_e_zero_sem_registro()
        {
            using (var uow = new UnitOfWork())
            using (uow._context.Database.BeginTransaction())
            {
                var repositorio = uow.InstrucoesRepository;
                Assert.Equal(new AtualizacaoPDV().itens.Last().Versao, repositorio.VersaoAtual());

                repositorio.Novo(new Instrucoes { Titulo = "Atualização PDV", Versao = 0 });
                Assert.Equal(1, repositorio.VersaoAtual());
                Assert.Equal("Esquema (004_Models/sql/schema.sql)", repositorio.UltimaInstrucaoExecutada().Descricao);

                uow._context.Database.ExecuteSqlCommand("DELETE FROM \"Gerencia\".\"Instrucoes\"");
                Assert.Equal(0, repositorio.VersaoAtual());
                Assert.Null(repositorio.UltimaInstrucaoExecutada());
            }
        }

        [Fact]
        public void Atualizar_sem_versao_mais_nova_nao_executa_nada()
        {
            using (var uow = new UnitOfWork())
            {
                var antes = uow._context.Instrucoes.Count();
                var resultado = uow.InstrucoesRepository.AtualizarBancoDeDados(Conexao);
                Assert.False(resultado.Success);
                Assert.True(string.IsNullOrEmpty(resultado.Message));
                Assert.Equal(antes, uow._context.Instrucoes.Count());
            }
        }

        [Fact]
        public void Atualizar_de_versao_anterior_leva_os_scripts_ao_SqlConnection_e_devolve_o_erro()
        {
            using (var uow = new UnitOfWork())
            using (uow._context.Database.BeginTransaction())
            {
                uow._context.Database.ExecuteSqlCommand("DELETE FROM \"Gerencia\".\"Instrucoes\"");
                var resultado = uow.InstrucoesRepository.AtualizarBancoDeDados(Conexao);
                Assert.False(resultado.Success);
                // The program hands over its EntitiesContext connection string; SqlConnection refuses it here.
                Assert.Equal("Keyword not supported: 'host'.", resultado.Message);
                Assert.Equal(0, uow._context.Instrucoes.Count());
            }
        }
    }
}
