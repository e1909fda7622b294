// Stand-in for ASP.NET Identity 2 on EF6 (Microsoft.AspNet.Identity.EntityFramework): the user,
// role, user-role, claim and login rows of the AspNet* tables.
using System;
using System.Collections.Generic;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser : IUser
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
            Roles = new List<IdentityUserRole>();
            Claims = new List<IdentityUserClaim>();
            Logins = new List<IdentityUserLogin>();
        }

        public IdentityUser(string userName) : this() { UserName = userName; }

        public virtual string Id { get; set; }
        public virtual string UserName { get; set; }
        public virtual string Email { get; set; }
        public virtual bool EmailConfirmed { get; set; }
        public virtual string PasswordHash { get; set; }
        public virtual string SecurityStamp { get; set; }
        public virtual string PhoneNumber { get; set; }
        public virtual bool PhoneNumberConfirmed { get; set; }
        public virtual bool TwoFactorEnabled { get; set; }
        public virtual DateTime? LockoutEndDateUtc { get; set; }
        public virtual bool LockoutEnabled { get; set; }
        public virtual int AccessFailedCount { get; set; }
        public virtual ICollection<IdentityUserRole> Roles { get; private set; }
        public virtual ICollection<IdentityUserClaim> Claims { get; private set; }
        public virtual ICollection<IdentityUserLogin> Logins { get; private set; }
    }

    public class IdentityRole : IRole
    {
        public IdentityRole()
        {
            Id = Guid.NewGuid().ToString();
            Users = new List<IdentityUserRole>();
        }

        public IdentityRole(string roleName) : this() { Name = roleName; }

        public string Id { get; set; }
        public string Name { get; set; }
        public virtual ICollection<IdentityUserRole> Users { get; private set; }
    }

    public class IdentityUserRole
    {
        public virtual string UserId { get; set; }
        public virtual string RoleId { get; set; }
    }

    public class IdentityUserClaim
    {
        public virtual int Id { get; set; }
        public virtual string UserId { get; set; }
        public virtual string ClaimType { get; set; }
        public virtual string ClaimValue { get; set; }
    }

    public class IdentityUserLogin
    {
        public virtual string LoginProvider { get; set; }
        public virtual string ProviderKey { get; set; }
        public virtual string UserId { get; set; }
    }
}
