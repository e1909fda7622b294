// Stand-in for ASP.NET Identity 2 on EF6 (Microsoft.AspNet.Identity.EntityFramework): user and
// role stores that read and save through the given DbContext.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class UserStore<TUser> : IUserStore<TUser> where TUser : IdentityUser
    {
        public UserStore(DbContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            Context = context;
        }

        public DbContext Context { get; private set; }
        public bool DisposeContext { get; set; }

        public IQueryable<TUser> Users { get { return Context.Set<TUser>(); } }

        public TUser FindById(string userId) { return userId == null ? null : Context.Set<TUser>().Find(userId); }

        public TUser FindByName(string userName) { return Users.FirstOrDefault(u => u.UserName == userName); }

        public void Create(TUser user)
        {
            Context.Set<TUser>().Add(user);
            Context.SaveChanges();
        }

        /// <summary>
        /// A user object the context doesn't track has its values copied onto the tracked row of
        /// the same Id, or is attached as modified when there is none.
        /// </summary>
        public void Update(TUser user)
        {
            if (user == null) throw new ArgumentNullException("user");
            Rastreado.Anexar(Context, user, u => u.Id == user.Id);
            Context.SaveChanges();
        }

        public string GetPasswordHash(TUser user) { return user.PasswordHash; }

        public void SetPasswordHash(TUser user, string passwordHash) { user.PasswordHash = passwordHash; }

        public string GetSecurityStamp(TUser user) { return user.SecurityStamp; }

        public void SetSecurityStamp(TUser user, string stamp) { user.SecurityStamp = stamp; }

        public IList<string> GetRoles(TUser user)
        {
            var id = user.Id;
            return (from ur in Context.Set<IdentityUserRole>()
                    join r in Context.Set<IdentityRole>() on ur.RoleId equals r.Id
                    where ur.UserId == id
                    select r.Name).ToList();
        }

        public void AddToRole(TUser user, string roleName)
        {
            var papel = Papel(roleName);
            user.Roles.Add(new IdentityUserRole { UserId = user.Id, RoleId = papel.Id });
        }

        public void RemoveFromRole(TUser user, string roleName)
        {
            var papel = Papel(roleName);
            var id = user.Id;
            var ligacao = Context.Set<IdentityUserRole>().FirstOrDefault(ur => ur.UserId == id && ur.RoleId == papel.Id);
            if (ligacao != null) Context.Set<IdentityUserRole>().Remove(ligacao);
        }

        private IdentityRole Papel(string roleName)
        {
            var papel = Context.Set<IdentityRole>().FirstOrDefault(r => r.Name == roleName);
            if (papel == null) throw new InvalidOperationException(string.Format("O grupo {0} não existe.", roleName));
            return papel;
        }

        public void Dispose()
        {
            if (DisposeContext) Context.Dispose();
        }
    }

    public class RoleStore<TRole> : IRoleStore<TRole, string> where TRole : IdentityRole
    {
        public RoleStore(DbContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            Context = context;
        }

        public DbContext Context { get; private set; }
        public bool DisposeContext { get; set; }

        public IQueryable<TRole> Roles { get { return Context.Set<TRole>(); } }

        public TRole FindById(string roleId) { return roleId == null ? null : Context.Set<TRole>().Find(roleId); }

        public TRole FindByName(string roleName) { return Roles.FirstOrDefault(r => r.Name == roleName); }

        public void Create(TRole role)
        {
            Context.Set<TRole>().Add(role);
            Context.SaveChanges();
        }

        public void Update(TRole role)
        {
            if (role == null) throw new ArgumentNullException("role");
            Rastreado.Anexar(Context, role, r => r.Id == role.Id);
            Context.SaveChanges();
        }

        public void Delete(TRole role)
        {
            if (role == null) throw new ArgumentNullException("role");
            var id = role.Id;
            var rastreado = Context.Entry(role).State == EntityState.Detached
                ? Context.Set<TRole>().Local.FirstOrDefault(r => r.Id == id) ?? Context.Set<TRole>().Find(id)
                : role;
            if (rastreado == null) return;
            Context.Set<TRole>().Remove(rastreado);
            Context.SaveChanges();
        }

        public void Dispose()
        {
            if (DisposeContext) Context.Dispose();
        }
    }

    internal static class Rastreado
    {
        public static void Anexar<T>(DbContext context, T entidade, Func<T, bool> mesmaChave) where T : class
        {
            var entrada = context.Entry(entidade);
            if (entrada.State != EntityState.Detached) return;
            var local = context.Set<T>().Local.FirstOrDefault(mesmaChave);
            if (local != null)
                context.Entry(local).CurrentValues.SetValues(entidade);
            else
            {
                context.Set<T>().Attach(entidade);
                entrada.State = EntityState.Modified;
            }
        }
    }
}
