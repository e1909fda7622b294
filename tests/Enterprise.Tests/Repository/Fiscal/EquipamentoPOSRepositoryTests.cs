/*
 * Checks that saving a POS terminal with an establishment from another company is refused and
 * leaves the stored terminal unchanged. The test uses the payment tests' Matriz helper to build
 * two establishments and saves a terminal under the first. It then asks
 * EquipamentoPOSRepository.Salvar, in the same context, to point the terminal at the second
 * establishment. Finally it rereads the row from a fresh context.
 */
using System;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Repository.Fiscal;
using Xunit;

namespace Enterprise.Tests.Repository.Fiscal
{
    /// <summary>
    /// Joins the TillDatabase collection, so xUnit runs this class one at a time with the other
    /// classes in that collection, against the same database.
    /// </summary>
    [Collection("TillDatabase")]
    public class EquipamentoPOSRepositoryTests
    {
        /// <summary>
        /// The fixture is taken only so xUnit prepares the database before the test runs. It is not
        /// used.
        /// </summary>
        public EquipamentoPOSRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Salvar_nao_liga_o_terminal_a_um_estabelecimento_de_outra_empresa()
        {
            // The ids are kept outside the first context so that the second context can look the
            // terminal up again.
            long terminalId, estabelecimentoId;
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja POS", "Administradora", out var administradora);
                var outra = PagamentoRepositoryTests.Matriz(ctx, "Loja POS Outra", "Cliente", out _);
                var grupo = PagamentoRepositoryTests.Grupo(ctx, estabelecimento.EmpresaID, "/Fiscal/EquipamentoPOS/Editar");
                var terminal = ctx.EquipamentoPOS.Add(new EquipamentoPOS { EmpresaID = estabelecimento.EmpresaID, EstabelecimentoID = estabelecimento.ID, AdministradoraID = administradora.ID, Nome = "POS 1", ChaveRequisicao = "1", Estabelecimento = "1", SerialPOS = "1" });
                ctx.SaveChanges();
                terminalId = terminal.ID;
                estabelecimentoId = estabelecimento.ID;
                var usuario = new Usuario { Id = null, EmpresaID = estabelecimento.EmpresaID, EstabelecimentoID = estabelecimento.ID, GrupoPermissaoID = grupo.Id };

                Assert.Contains("Estabelecimento não encontrado", Assert.Throws<Exception>(() => new EquipamentoPOSRepository(ctx).Salvar(new EquipamentoPOS { ID = terminal.ID, EstabelecimentoID = outra.ID, AdministradoraID = administradora.ID, Nome = "POS 1", ChaveRequisicao = "1", Estabelecimento = "1", SerialPOS = "1" }, usuario)).Message);
            }
            // A new context reads the database rather than the first context's tracked entity, so
            // this shows that the rejected Salvar wrote nothing.
            using (var ctx = new EntitiesContext())
                Assert.Equal(estabelecimentoId, ctx.EquipamentoPOS.Find(terminalId).EstabelecimentoID);
        }
    }
}
