// Stand-in for ASP.NET Identity 2 (Microsoft.AspNet.Identity.Core): the user manager over an
// IUserStore, with the synchronous calls the project makes (find, create with a hashed
// password, update, password and role changes) and the claims identity for a sign-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public class UserManager<TUser> : IDisposable where TUser : class, IUser
    {
        public const string SecurityStampClaimType = "AspNet.Identity.SecurityStamp";

        public UserManager(IUserStore<TUser> store)
        {
            if (store == null) throw new ArgumentNullException("store");
            Store = store;
            PasswordHasher = new PasswordHasher();
            UserValidator = new UserValidator<TUser>(this);
            TwoFactorProviders = new Dictionary<string, IUserTokenProvider<TUser>>();
        }

        protected internal IUserStore<TUser> Store { get; set; }
        public IPasswordHasher PasswordHasher { get; set; }
        public UserValidator<TUser> UserValidator { get; set; }
        public PasswordValidator PasswordValidator { get; set; }
        public IIdentityMessageService EmailService { get; set; }
        public IIdentityMessageService SmsService { get; set; }
        public IDictionary<string, IUserTokenProvider<TUser>> TwoFactorProviders { get; private set; }

        public virtual IQueryable<TUser> Users { get { return Store.Users; } }

        public virtual void RegisterTwoFactorProvider(string twoFactorProvider, IUserTokenProvider<TUser> provider)
        {
            if (twoFactorProvider == null) throw new ArgumentNullException("twoFactorProvider");
            if (provider == null) throw new ArgumentNullException("provider");
            TwoFactorProviders[twoFactorProvider] = provider;
        }

        public virtual TUser FindById(string userId) { return Store.FindById(userId); }

        public virtual TUser FindByName(string userName)
        {
            if (userName == null) throw new ArgumentNullException("userName");
            return Store.FindByName(userName);
        }

        public virtual IdentityResult Create(TUser user)
        {
            var resultado = ValidarUsuario(user);
            if (!resultado.Succeeded) return resultado;
            Store.SetSecurityStamp(user, NovoCarimbo());
            Store.Create(user);
            return IdentityResult.Success;
        }

        public virtual IdentityResult Create(TUser user, string password)
        {
            if (password == null) throw new ArgumentNullException("password");
            var resultado = ValidarSenha(password);
            if (!resultado.Succeeded) return resultado;
            Store.SetPasswordHash(user, PasswordHasher.HashPassword(password));
            return Create(user);
        }

        public virtual IdentityResult Update(TUser user)
        {
            var resultado = ValidarUsuario(user);
            if (!resultado.Succeeded) return resultado;
            Store.Update(user);
            return IdentityResult.Success;
        }

        public virtual IdentityResult AddPassword(string userId, string password)
        {
            var user = ObterUsuario(userId);
            if (Store.GetPasswordHash(user) != null) return IdentityResult.Failed("O usuário já tem uma senha.");
            var resultado = ValidarSenha(password);
            if (!resultado.Succeeded) return resultado;
            Store.SetPasswordHash(user, PasswordHasher.HashPassword(password));
            Store.SetSecurityStamp(user, NovoCarimbo());
            Store.Update(user);
            return IdentityResult.Success;
        }

        public virtual IdentityResult RemovePassword(string userId)
        {
            var user = ObterUsuario(userId);
            Store.SetPasswordHash(user, null);
            Store.SetSecurityStamp(user, NovoCarimbo());
            Store.Update(user);
            return IdentityResult.Success;
        }

        public virtual IList<string> GetRoles(string userId) { return Store.GetRoles(ObterUsuario(userId)); }

        public virtual IdentityResult AddToRole(string userId, string role)
        {
            var user = ObterUsuario(userId);
            if (Store.GetRoles(user).Contains(role)) return IdentityResult.Failed("O usuário já pertence ao grupo " + role + ".");
            Store.AddToRole(user, role);
            Store.Update(user);
            return IdentityResult.Success;
        }

        public virtual IdentityResult RemoveFromRole(string userId, string role)
        {
            var user = ObterUsuario(userId);
            if (!Store.GetRoles(user).Contains(role)) return IdentityResult.Failed("O usuário não pertence ao grupo " + role + ".");
            Store.RemoveFromRole(user, role);
            Store.Update(user);
            return IdentityResult.Success;
        }

        /// <summary>Claims of a sign-in: the user's id and name, its security stamp and one claim per role.</summary>
        public virtual Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            if (user == null) throw new ArgumentNullException("user");
            var identidade = new ClaimsIdentity(authenticationType, ClaimTypes.Name, ClaimTypes.Role);
            identidade.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id));
            identidade.AddClaim(new Claim(ClaimTypes.Name, user.UserName ?? string.Empty));
            var carimbo = Store.GetSecurityStamp(user);
            if (carimbo != null) identidade.AddClaim(new Claim(SecurityStampClaimType, carimbo));
            foreach (var papel in Store.GetRoles(user))
                identidade.AddClaim(new Claim(ClaimTypes.Role, papel));
            return Task.FromResult(identidade);
        }

        private TUser ObterUsuario(string userId)
        {
            var user = FindById(userId);
            if (user == null) throw new InvalidOperationException(string.Format("Usuário {0} não encontrado.", userId));
            return user;
        }

        private IdentityResult ValidarUsuario(TUser user)
        {
            if (user == null) throw new ArgumentNullException("user");
            return UserValidator == null ? IdentityResult.Success : UserValidator.Validate(user);
        }

        private IdentityResult ValidarSenha(string password)
        {
            return PasswordValidator == null ? IdentityResult.Success : PasswordValidator.Validate(password);
        }

        private static string NovoCarimbo() { return Guid.NewGuid().ToString(); }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && Store != null) Store.Dispose();
        }
    }
}
