/*
 * Drives UnitOfWork's repositories on the shared database as the till uses them. The tests store
 * and change the Parametro row, record the computer as a Dispositivo at start, rerun the setup
 * wizard, and take the next Pessoa code. Setup rows go in through a plain EntitiesContext, and the
 * checks read through a new context or unit of work. Each test makes its own Empresa so that other
 * tests' rows don't match its queries.
 */
using System;
using System.Data.Entity;
using System.Linq;
using Models;
using Models.Configuracao;
using Models.dbo;
using Models.Movimentacao;
using Models.Pdv;
using Models.Seguranca;
using Sincronizador.Services.Pdv;
using Repository;
using ViewModels.Cadastro;
using Xunit;

namespace Enterprise.Tests.TillDatabase
{
    /// <summary>The till's Parametro and device rows and the company's setup, written and read through UnitOfWork's repositories.</summary>
    [Collection("TillDatabase")]
    public class UnitOfWorkTests
    {
        /// <summary>
        /// Taking the fixture has the database built before these tests run.
        /// </summary>
        public UnitOfWorkTests(EntitiesDatabase database) { }

        [Fact]
        public void Parametro_gravado_lido_e_alterado_por_um_Save()
        {
            // The insert commits in its own unit of work, so the reads below find a stored row.
            using (var uow = new UnitOfWork())
                uow.ParametroRepository.Novo(new Parametro { EmpresaHash = "empresa", UsuarioEmail = "caixa@loja", Horario0810 = true });
            try
            {
                using (var uow = new UnitOfWork())
                {
                    // As the program reads it at start (Principal): the first row, with its till.
                    var parametro = uow.ParametroRepository.ObterTodos().Include(x => x.FrenteCaixa).Single();
                    // FrenteCaixa is null because the row was saved without a till.
                    Assert.Equal(new object[] { "empresa", "caixa@loja", true, null }, new object[] { parametro.EmpresaHash, parametro.UsuarioEmail, parametro.Horario0810, parametro.FrenteCaixa });
                    parametro.UsuarioEmail = "gerente@loja";
                    // One Save writes the change made to the tracked entity.
                    uow.Save();
                }
                using (var uow = new UnitOfWork())
                    Assert.Equal("gerente@loja", uow.ParametroRepository.ObterTodos().Single().UsuarioEmail);
            }
            finally
            {
                // Empties the table whether or not the checks passed, leaving no Parametro row for
                // the rest of the collection.
                using (var uow = new UnitOfWork())
                    uow._context.Database.ExecuteSqlCommand("DELETE FROM \"Pdv\".\"Parametro\"");
            }
        }
    
        [Fact]
        public void Registro_do_computador_na_partida_grava_um_Dispositivo_e_a_segunda_partida_o_atualiza()
        {
            Estabelecimento loja;
            using (var ctx = new EntitiesContext())
            {
                var empresa = ctx.Empresa.Add(new Empresa { Nome = "Empresa do computador" });
                ctx.SaveChanges();
                loja = ctx.Estabelecimento.Add(new Estabelecimento { Nome = "Loja do computador", EmpresaID = empresa.ID });
                ctx.SaveChanges();
            }
            // As Principal_Load records the machine it runs on.
            Dispositivo Partida()
            {
                // Each start opens its own UnitOfWork and passes the same machine data and
                // establishment.
                using (var uow = new UnitOfWork())
                    return uow.DispositivoRepository.SalvarDadosSincronizadorComputadorLocal("1.0.0.0", Maquina.GetOSInformation(),
                        Maquina.GetProcessorInformation(), Maquina.GetPhysicalMemory(), loja.EmpresaID, loja.ID, loja.Nome);
            }
            var primeira = Partida();
            var segunda = Partida();

            using (var ctx = new EntitiesContext())
            {
                var gravado = ctx.Dispositivo.Where(x => x.EstabelecimentoID == loja.ID).ToList();
                // Two starts leave one row and return one GUID, so the second start updated the
                // first start's row.
                Assert.Single(gravado);
                Assert.Equal(primeira.GUID, segunda.GUID);
                // The stored fields are the values passed in, and
                // FinalizarVendaAutomaticoDispositivoID stays null.
                Assert.Equal(new object[] { "1.0.0.0", Maquina.GetOSInformation(), Maquina.GetProcessorInformation(), Maquina.GetPhysicalMemory(), null },
                    new object[] { gravado[0].VersaoAtual, gravado[0].SO, gravado[0].CPU, gravado[0].Memoria, gravado[0].FinalizarVendaAutomaticoDispositivoID });
            }
        }

        [Fact]
        public void Wizard_repetido_grava_a_operacao_nova_na_tabela_de_preco_existente_e_cria_o_painel()
        {
            Preco varejo;
            var usuario = new Usuario { Id = null };
            using (var ctx = new EntitiesContext())
            {
                var empresa = ctx.Empresa.Add(new Empresa { Nome = "Empresa do assistente" });
                ctx.SaveChanges();
                var loja = ctx.Estabelecimento.Add(new Estabelecimento { Nome = "Matriz", EmpresaID = empresa.ID });
                // The wizard's selected price table has this row's name, and the new operation
                // must point at this row.
                varejo = ctx.Preco.Add(new Preco { EmpresaID = empresa.ID, Nome = "Varejo", Tipo = 1 });
                ctx.SaveChanges();
                usuario.EmpresaID = empresa.ID;
                usuario.EstabelecimentoID = loja.ID;
            }
            // A rerun: the chosen price table is already there, the operation is new, and there is no control panel yet.
            var assistente = new WizardViewModel { Nome = "Empresa do assistente", EstabelecimentoNome = "Matriz", Movimentacao = true, ParticipanteConsumidorFinal = true };
            assistente.TabelaPreco.Add(new WizardItemViewModel { Selecionado = true, Nome = "Varejo" });
            assistente.Operacao.Add(new WizardItemViewModel { Selecionado = true, Nome = "Compra Normal", Guid = Guid.NewGuid() });
            using (var uow = new UnitOfWork())
                uow.EmpresaRepository.Wizard(assistente, usuario);

            using (var ctx = new EntitiesContext())
            {
                // Single also fails if the company ends up with more than one operation.
                Assert.Equal(varejo.ID, ctx.Operacao.Single(x => x.EmpresaID == usuario.EmpresaID).PrecoID);
                // The panel the wizard creates has a default sale client in its movement settings.
                Assert.NotNull(ctx.PainelControle.Single(x => x.EmpresaID == usuario.EmpresaID).PainelControleMovimentacao.VendaClientePadraoID);
            }
        }

        [Fact]
        public void Proximo_codigo_de_pessoa_passa_por_cima_de_codigo_nao_numerico()
        {
            int empresaID;
            using (var ctx = new EntitiesContext())
            {
                var empresa = ctx.Empresa.Add(new Empresa { Nome = "Empresa dos códigos" });
                ctx.SaveChanges();
                empresaID = empresa.ID;
                // "C-01" must be passed over, not break the count: 7 is the highest numeric code,
                // so the next is 8.
                ctx.Pessoa.Add(new Pessoa { EmpresaID = empresaID, Nome = "Cliente migrado", Codigo = "C-01" });
                ctx.Pessoa.Add(new Pessoa { EmpresaID = empresaID, Nome = "Cliente", Codigo = "7" });
                ctx.SaveChanges();
            }
            using (var uow = new UnitOfWork())
                Assert.Equal(8, uow.PessoaRepository.GetProximoCodigo(empresaID));
        }
    }
}
