using System.Data.Entity;
using System.Linq;
using Models.Pdv;
using Repository;
using Xunit;

namespace Enterprise.Tests.TillDatabase
{
    /// <summary>The till's Parametro row, written and read through UnitOfWork's repositories.</summary>
    [Collection("TillDatabase")]
    public class UnitOfWorkTests
    {
        public UnitOfWorkTests(EntitiesDatabase database) { }

        [Fact]
        public void Parametro_gravado_lido_e_alterado_por_um_Save()
        {
            using (var uow = new UnitOfWork())
                uow.ParametroRepository.Novo(new Parametro { EmpresaHash = "empresa", UsuarioEmail = "caixa@loja", Horario0810 = true });
            try
            {
                using (var uow = new UnitOfWork())
                {
                    // As the program reads it at start (Principal): the first row, with its till.
                    var parametro = uow.ParametroRepository.ObterTodos().Include(x => x.FrenteCaixa).Single();
                    Assert.Equal(new object[] { "empresa", "caixa@loja", true, null }, new object[] { parametro.EmpresaHash, parametro.UsuarioEmail, parametro.Horario0810, parametro.FrenteCaixa });
                    parametro.UsuarioEmail = "gerente@loja";
                    uow.Save();
                }
                using (var uow = new UnitOfWork())
                    Assert.Equal("gerente@loja", uow.ParametroRepository.ObterTodos().Single().UsuarioEmail);
            }
            finally
            {
                using (var uow = new UnitOfWork())
                    uow._context.Database.ExecuteSqlCommand("DELETE FROM \"Pdv\".\"Parametro\"");
            }
        }
    }
}
