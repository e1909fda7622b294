/*
 * Saves a user with the hash of "senha antiga". A UsuarioRepository is then built through Create,
 * inside an OwinContext that holds an EntitiesContext. The test loads the user, sets a
 * three-character password and requires Salvar to throw ApplicationException. A fresh context must
 * then still show the original hash. The finally block removes the user whether the test passes or
 * not.
 */
using System;
using Enterprise.Tests.TillDatabase;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Models;
using Models.dbo;
using Models.Seguranca;
using Repository.Seguranca;
using Xunit;

namespace Enterprise.Tests.Repository.Seguranca
{
    [Collection("TillDatabase")]
    public class UsuarioRepositoryTests
    {
        public UsuarioRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Salvar_com_senha_nova_curta_recusa_e_o_usuario_fica_com_a_senha_que_tinha()
        {
            // The Id is fixed before setup so the finally block can find the user even when setup
            // fails.
            var usuario = new Usuario { Id = Guid.NewGuid().ToString(), Email = "gerente@usuario.example" };
            try
            {
                using (var ctx = new EntitiesContext())
                {
                    var empresa = ctx.Empresa.Add(new Empresa { Nome = "Empresa do usuário" });
                    ctx.SaveChanges();
                    var loja = ctx.Estabelecimento.Add(new Estabelecimento { Nome = "Loja", EmpresaID = empresa.ID });
                    ctx.SaveChanges();
                    usuario.UserName = usuario.Email; usuario.EmpresaID = empresa.ID; usuario.EstabelecimentoID = loja.ID;
                    // The ASP.NET Identity PasswordHasher produces the stored hash, which also
                    // stays on the usuario object for the final comparison.
                    usuario.PasswordHash = new PasswordHasher().HashPassword("senha antiga");
                    ctx.Users.Add(usuario);
                    ctx.SaveChanges();
                }
                // The manager as each request builds it (Create), with its six-character password rule.
                using (var ctx = new EntitiesContext())
                using (var repositorio = UsuarioRepository.Create(new IdentityFactoryOptions<UsuarioRepository>(),
                    new OwinContext().Set("AspNet.Identity.Owin:" + typeof(EntitiesContext).AssemblyQualifiedName, ctx)))
                {
                    var editado = repositorio.FindById(usuario.Id);
                    editado.Password = "123";
                    // The rejected save must surface as ApplicationException; any other exception
                    // type fails the assertion.
                    Assert.Throws<ApplicationException>(() => repositorio.Salvar(editado));
                }
                using (var ctx = new EntitiesContext())
                    Assert.Equal(usuario.PasswordHash, ctx.Users.Find(usuario.Id).PasswordHash);
            }
            finally
            {
                // The till's first user stands for other tests' imports: this one leaves.
                using (var ctx = new EntitiesContext())
                {
                    var gravado = ctx.Users.Find(usuario.Id);
                    // The user is removed only if it exists, so a failed setup does not raise a
                    // second error here.
                    if (gravado != null) { ctx.Users.Remove(gravado); ctx.SaveChanges(); }
                }
            }
        }
    }
}
