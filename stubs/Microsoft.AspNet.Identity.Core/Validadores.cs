// Stand-in for ASP.NET Identity 2 (Microsoft.AspNet.Identity.Core): the user name / e-mail and
// password rules a UserManager checks before it saves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public class UserValidator<TUser> where TUser : class, IUser
    {
        private readonly UserManager<TUser> manager;

        public UserValidator(UserManager<TUser> manager)
        {
            if (manager == null) throw new ArgumentNullException("manager");
            this.manager = manager;
            AllowOnlyAlphanumericUserNames = true;
        }

        public bool AllowOnlyAlphanumericUserNames { get; set; }
        public bool RequireUniqueEmail { get; set; }

        public virtual IdentityResult Validate(TUser user)
        {
            if (user == null) throw new ArgumentNullException("user");
            var erros = new List<string>();

            if (string.IsNullOrWhiteSpace(user.UserName))
                erros.Add("O nome de usuário não pode ser vazio.");
            else
            {
                if (AllowOnlyAlphanumericUserNames && !user.UserName.All(char.IsLetterOrDigit))
                    erros.Add(string.Format("O nome de usuário {0} só pode conter letras e dígitos.", user.UserName));
                var outro = manager.FindByName(user.UserName);
                if (outro != null && outro.Id != user.Id)
                    erros.Add(string.Format("O nome {0} já está em uso.", user.UserName));
            }

            if (RequireUniqueEmail)
            {
                if (string.IsNullOrWhiteSpace(user.Email))
                    erros.Add("O e-mail não pode ser vazio.");
                else
                {
                    var email = user.Email;
                    var id = user.Id;
                    if (manager.Users.Any(u => u.Email == email && u.Id != id))
                        erros.Add(string.Format("O e-mail {0} já está em uso.", email));
                }
            }
            return new IdentityResult(erros);
        }
    }

    public class PasswordValidator
    {
        public int RequiredLength { get; set; }
        public bool RequireNonLetterOrDigit { get; set; }
        public bool RequireDigit { get; set; }
        public bool RequireLowercase { get; set; }
        public bool RequireUppercase { get; set; }

        public virtual IdentityResult Validate(string password)
        {
            if (password == null) throw new ArgumentNullException("password");
            var erros = new List<string>();
            if (password.Length < RequiredLength)
                erros.Add(string.Format("A senha deve ter ao menos {0} caracteres.", RequiredLength));
            if (RequireNonLetterOrDigit && password.All(char.IsLetterOrDigit))
                erros.Add("A senha deve ter ao menos um caractere que não seja letra nem dígito.");
            if (RequireDigit && !password.Any(char.IsDigit))
                erros.Add("A senha deve ter ao menos um dígito.");
            if (RequireLowercase && !password.Any(char.IsLower))
                erros.Add("A senha deve ter ao menos uma letra minúscula.");
            if (RequireUppercase && !password.Any(char.IsUpper))
                erros.Add("A senha deve ter ao menos uma letra maiúscula.");
            return new IdentityResult(erros);
        }

        public virtual Task<IdentityResult> ValidateAsync(string item)
        {
            return Task.FromResult(Validate(item));
        }
    }

    /// <summary>A two-factor code channel registered on a UserManager.</summary>
    public interface IUserTokenProvider<TUser> where TUser : class, IUser
    {
    }

    public class PhoneNumberTokenProvider<TUser> : IUserTokenProvider<TUser> where TUser : class, IUser
    {
        public string MessageFormat { get; set; }
    }

    public class EmailTokenProvider<TUser> : IUserTokenProvider<TUser> where TUser : class, IUser
    {
        public string Subject { get; set; }
        public string BodyFormat { get; set; }
    }
}
