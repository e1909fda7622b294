/*
 * Manages application users on top of ASP.NET Identity's UserManager, backed by an Entity
 * Framework UserStore. The static factory builds one configured manager per OWIN request. Lookups
 * query the Users set, most of them limited to one EmpresaID, and two build sorted combo-box lists
 * of people tied to active users. Salvar validates, then either creates the user with a password
 * and role or updates it, replacing the password and role when needed. The Atualiza methods change
 * one field and report any failure as false.
 */
using Models;
using Models.dbo;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using System.Data.Entity;
using ViewModels.Componente;

namespace Repository.Seguranca
{
    public class UsuarioRepository : UserManager<Usuario>
    {
        public UsuarioRepository(IUserStore<Usuario> store) : base(store) { }

        /// <summary>
        /// Builds the manager over the EntitiesContext registered in the OWIN context, so the user
        /// store uses that request's context rather than opening its own.
        /// </summary>
        public static UsuarioRepository Create(IdentityFactoryOptions<UsuarioRepository> options,
            IOwinContext context)
        {
            //Cada requisição http do Asp.Net Identity será um novo contexto
            //e um novo UserManager<IdentityUser>()
            var manager = new UsuarioRepository(new UserStore<Usuario>(context.Get<EntitiesContext>()));

            // Configure validation logic for usernames
            manager.UserValidator = new UserValidator<Usuario>(manager)
            {
                AllowOnlyAlphanumericUserNames = false,
                RequireUniqueEmail = true
            };

            // Configure validation logic for passwords
            manager.PasswordValidator = new PasswordValidator
            {
                RequiredLength = 6,
                RequireNonLetterOrDigit = false,
                RequireDigit = false,
                RequireLowercase = false,
                RequireUppercase = false,
            };

            // Register two factor authentication providers. This application uses Phone and Emails as a step of receiving a code for verifying the user
            // You can write your own provider and plug it in here.
            manager.RegisterTwoFactorProvider("PhoneCode", new PhoneNumberTokenProvider<Usuario>
            {
                MessageFormat = "Your security code is: {0}"
            });
            manager.RegisterTwoFactorProvider("EmailCode", new EmailTokenProvider<Usuario>
            {
                Subject = "Security Code",
                BodyFormat = "Your security code is: {0}"
            });

            manager.EmailService = new EmailService();
            manager.SmsService = new SmsService();
            return manager;
        }

        public Usuario ObterPorId(string id, int empresaID)
        {
            return Users.FirstOrDefault(x => x.Id == id && x.EmpresaID == empresaID);
        }

        public Usuario ObterPorPessoaID(long pPessoaID, int empresaID)
        {
            return Users.FirstOrDefault(x => x.PessoaID == pPessoaID && x.EmpresaID == empresaID);
        }

        public Usuario ObterPorCodigo(int empresaId, string codigo)
        {
            // Include loads Pessoa with the user, and the PessoaID null check keeps users without
            // a linked person out of the match on Pessoa.Codigo.
            return Users.Include(x => x.Pessoa).FirstOrDefault(f => f.PessoaID != null && f.Pessoa.Codigo == codigo && f.EmpresaID == empresaId);
        }

        public List<Usuario> ObterPorGrupoPermissao(string grupo, int empresaID)
        {
            return Users.Where(x => x.GrupoPermissaoID == grupo && x.EmpresaID == empresaID).ToList();
        }
        public Usuario ObterPorUserName(string userName)
        {
            // This lookup and ObterPorEmail search across all companies, returning the first match
            // with Empresa loaded.
            return Users.Include(x => x.Empresa).FirstOrDefault(x => x.UserName == userName);
        }
        public Usuario ObterPorEmail(string email)
        {
            return Users.Include(x => x.Empresa).Include(x => x.Pessoa).FirstOrDefault(x => x.Email == email);
        }

        public Usuario ObterUsuarioPrincipal(int empresaID)
        {
            // Returns the first user of the company flagged ResponsavelEmpresa, or null if there
            // is none.
            return Users.FirstOrDefault(x => x.EmpresaID == empresaID && x.ResponsavelEmpresa);
        }

        public bool ExisteColaboradorJaCadastrado(long pPessoaID, int empresaID)
        {
            return Users.Any(x => x.PessoaID == pPessoaID && x.EmpresaID == empresaID);
        }

        public IList<Usuario> ObterTodos(int empresaID)
        {
            return Users.Where(x => x.EmpresaID == empresaID).ToList();
        }
        public IList<Usuario> ObterTodosSemOTodos(int empresaID)
        {
            // Leaves out inactive users and the one account with a fixed shared email address.
            return Users.Where(x => x.EmpresaID == empresaID && x.Email != "todos@lanrovia.com.br" && x.Ativo).ToList();
        }
        public IList<ComboBoxGrandeID> ObterTodosSemOTodosComboBoxPessoa(int empresaID)
        {
            // ToList runs the filtered query first, so the mapping to ApelidoOuNome and the sort
            // by name happen in memory on the loaded Pessoa rows; id is the person's ID.
            return Users.Include(i => i.Pessoa).Where(x => x.EmpresaID == empresaID && x.Email != "todos@lanrovia.com.br" && x.Ativo && x.PessoaID != null).ToList().Select(s =>
            new ComboBoxGrandeID
            {
                id = s.Pessoa.ID,
                nome = s.Pessoa.ApelidoOuNome
            }
            ).OrderBy(o => o.nome).ToList();
        }
        public IList<ComboBoxStringID> ObterTodosSemOTodosComboBoxPessoaIdUsuario(int empresaID)
        {
            // Same filter as the list above, but each item carries the user's string Id instead of
            // the person's ID.
            return Users.Include(i => i.Pessoa).Where(x => x.EmpresaID == empresaID && x.Email != "todos@lanrovia.com.br" && x.Ativo && x.PessoaID != null).ToList().Select(s =>
            new ComboBoxStringID
            {
                id = s.Id,
                nome = s.Pessoa.ApelidoOuNome
            }
            ).OrderBy(o => o.nome).ToList();
        }
        public IList<Usuario> ObterTodos()
        {
            return Users.ToList();
        }

        public void Salvar(Usuario usuario)
        {
            // When no user has this Id the user is created; otherwise it is updated. Any Identity
            // error is joined with ". " into one ApplicationException.
            var usuarioAtual = this.FindById(usuario.Id);

            ValidarEntidade(usuario, usuarioAtual);

            if (usuarioAtual == null)
            {
                // Create with a password also runs the PasswordValidator and hashes the password,
                // and the role is added only once the user exists.
                var result = this.Create(usuario, usuario.Password);
                if (result.Errors.Any())
                {
                    throw new ApplicationException(string.Join(". ", result.Errors));
                }
                this.AddToRole(usuario.Id, usuario.Grupo);
            }
            else
            {
                var result = this.Update(usuario);

                if (result.Errors.Any())
                {
                    throw new ApplicationException(string.Join(". ", result.Errors));
                }
                // A blank password on update keeps the current one. Update does not check
                // passwords, so the rule is checked here before RemovePassword; otherwise a
                // rejected password would leave the user with none.
                if (!string.IsNullOrWhiteSpace(usuario.Password))
                {
                    var validacao = PasswordValidator.ValidateAsync(usuario.Password).Result;
                    if (!validacao.Succeeded)
                    {
                        throw new ApplicationException(string.Join(". ", validacao.Errors));
                    }
                    this.RemovePassword(usuario.Id);
                    this.AddPassword(usuario.Id, usuario.Password);
                }
                // Only the first role counts as the user's group. For example, with current role
                // "Admin" and Grupo "Vendas", the code removes "Admin" and adds "Vendas"; a null
                // Grupo leaves the roles unchanged.
                var roleName = this.GetRoles(usuarioAtual.Id).FirstOrDefault();
                if (usuario.Grupo != null && (roleName != usuario.Grupo))
                {
                    if (roleName != null)
                    {
                        this.RemoveFromRole(usuario.Id, roleName);
                    }
                    this.AddToRole(usuario.Id, usuario.Grupo);
                }
            }
        }

        /// <summary>
        /// Throws for the first broken rule: no person given (PessoaID 0 and no Pessoa), a new
        /// UserName already taken, or an empty UserName. The name clash is checked only on update,
        /// because usuarioAtual is null for a new user.
        /// </summary>
        public void ValidarEntidade(Usuario usuario, Usuario usuarioAtual)
        {
            if (usuario.PessoaID == 0 && usuario.Pessoa == null)
            {
                throw new ApplicationException("Informe a pessoa associada ao usuário");
            }

            if (usuarioAtual != null && usuario.UserName != usuarioAtual.UserName && this.FindByName(usuario.UserName) != null)
            {
                throw new ApplicationException(string.Format("Já existe um grupo com o nome {0}", usuario.UserName));
            }
            if (string.IsNullOrWhiteSpace(usuario.UserName))
            {
                throw new ApplicationException("O nome de usuário não pode ser vazio");
            }
        }

        /// <summary>
        /// Returns the GrupoPermissao whose Name matches the user's first role, read through a new
        /// EntitiesContext, or null when the user has no role.
        /// </summary>
        public Models.Seguranca.GrupoPermissao GetGrupo(string usuarioId)
        {
            var contexto = new EntitiesContext();
            var user = this.FindById(usuarioId);
            var roleName = this.GetRoles(usuarioId).FirstOrDefault();
            if (roleName == null) return null;
            var roleStore = new RoleStore<Models.Seguranca.GrupoPermissao>(contexto);
            return roleStore.Roles.FirstOrDefault(r => r.Name == roleName);
        }

        public bool AtualizaMenuID(byte menuId, string id)
        {
            // Any exception, including the one raised when no user has this id and u is null, is
            // caught and returned as false.
            try
            {
                Usuario u = this.FindById(id);
                u.MenuID = menuId;
                this.Update(u);
                return true;
            }
            catch { return false; }
        }

        public bool AtualizaRelatorio(string id, byte quantidade)
        {
            try
            {
                Usuario u = this.FindById(id);
                
                this.Update(u);
                return true;
            }
            catch { return false; }
        }

        public bool AtualizaMeuLanroVia(string id)
        {
            try
            {
                Usuario u = this.FindById(id);
                // Toggles the flag: true becomes false, false becomes true, and null stays null.
                u.MeuLanroVia = u.MeuLanroVia == null ? null : !u.MeuLanroVia; // Se nulo, deixa nulo
                this.Update(u);
                return true;
            }
            catch { return false; }
        }
    }
}
