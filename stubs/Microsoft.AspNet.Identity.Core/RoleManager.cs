// Stand-in for ASP.NET Identity 2 (Microsoft.AspNet.Identity.Core): the role manager over an
// IRoleStore, with the calls the project makes.
using System;
using System.Linq;

namespace Microsoft.AspNet.Identity
{
    public class RoleManager<TRole> : IDisposable where TRole : class, IRole
    {
        public RoleManager(IRoleStore<TRole, string> store)
        {
            if (store == null) throw new ArgumentNullException("store");
            Store = store;
        }

        protected IRoleStore<TRole, string> Store { get; private set; }

        public virtual IQueryable<TRole> Roles { get { return Store.Roles; } }

        public virtual TRole FindById(string roleId) { return Store.FindById(roleId); }

        public virtual TRole FindByName(string roleName) { return Store.FindByName(roleName); }

        public virtual bool RoleExists(string roleName)
        {
            if (roleName == null) throw new ArgumentNullException("roleName");
            return Store.FindByName(roleName) != null;
        }

        public virtual IdentityResult Create(TRole role)
        {
            var resultado = Validar(role);
            if (!resultado.Succeeded) return resultado;
            Store.Create(role);
            return IdentityResult.Success;
        }

        public virtual IdentityResult Update(TRole role)
        {
            var resultado = Validar(role);
            if (!resultado.Succeeded) return resultado;
            Store.Update(role);
            return IdentityResult.Success;
        }

        public virtual IdentityResult Delete(TRole role)
        {
            if (role == null) throw new ArgumentNullException("role");
            Store.Delete(role);
            return IdentityResult.Success;
        }

        private IdentityResult Validar(TRole role)
        {
            if (role == null) throw new ArgumentNullException("role");
            if (string.IsNullOrWhiteSpace(role.Name)) return IdentityResult.Failed("O nome do grupo não pode ser vazio.");
            var outro = Store.FindByName(role.Name);
            if (outro != null && outro.Id != role.Id) return IdentityResult.Failed(string.Format("O nome {0} já está em uso.", role.Name));
            return IdentityResult.Success;
        }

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
