// Stand-in for ASP.NET Identity 2 (Microsoft.AspNet.Identity.Core): the user, role and store
// contracts that the project's managers and stores use. Written for this build, synchronous.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public interface IUser
    {
        string Id { get; }
        string UserName { get; set; }
        string Email { get; set; }
    }

    public interface IRole
    {
        string Id { get; }
        string Name { get; set; }
    }

    /// <summary>Persistence of users, their password hashes, stamps and roles.</summary>
    public interface IUserStore<TUser> : IDisposable where TUser : class, IUser
    {
        IQueryable<TUser> Users { get; }
        TUser FindById(string userId);
        TUser FindByName(string userName);
        void Create(TUser user);
        void Update(TUser user);
        string GetPasswordHash(TUser user);
        void SetPasswordHash(TUser user, string passwordHash);
        void SetSecurityStamp(TUser user, string stamp);
        string GetSecurityStamp(TUser user);
        IList<string> GetRoles(TUser user);
        void AddToRole(TUser user, string roleName);
        void RemoveFromRole(TUser user, string roleName);
    }

    public interface IRoleStore<TRole, in TKey> : IDisposable where TRole : class, IRole
    {
        IQueryable<TRole> Roles { get; }
        TRole FindById(TKey roleId);
        TRole FindByName(string roleName);
        void Create(TRole role);
        void Update(TRole role);
        void Delete(TRole role);
    }

    public class IdentityMessage
    {
        public string Destination { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public interface IIdentityMessageService
    {
        Task SendAsync(IdentityMessage message);
    }

    public static class DefaultAuthenticationTypes
    {
        public const string ApplicationCookie = "ApplicationCookie";
    }

    /// <summary>Outcome of a manager operation; Errors is empty when it succeeded.</summary>
    public class IdentityResult
    {
        public IdentityResult(IEnumerable<string> errors)
        {
            Errors = (errors ?? Enumerable.Empty<string>()).ToList();
            Succeeded = !Errors.Any();
        }

        public bool Succeeded { get; private set; }
        public IEnumerable<string> Errors { get; private set; }

        public static IdentityResult Success { get { return new IdentityResult(null); } }

        public static IdentityResult Failed(params string[] errors) { return new IdentityResult(errors); }
    }
}
