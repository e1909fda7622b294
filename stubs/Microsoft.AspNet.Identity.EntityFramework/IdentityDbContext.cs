// Stand-in for ASP.NET Identity 2 on EF6 (Microsoft.AspNet.Identity.EntityFramework): a
// DbContext holding the users and roles, mapped onto the AspNetUsers, AspNetRoles,
// AspNetUserRoles, AspNetUserClaims and AspNetUserLogins tables.
using System.Data.Common;
using System.Data.Entity;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        public IdentityDbContext(string nameOrConnectionString) : base(nameOrConnectionString) { }

        public IdentityDbContext(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection) { }

        public virtual IDbSet<TUser> Users { get; set; }
        public virtual IDbSet<IdentityRole> Roles { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            if (typeof(TUser) != typeof(IdentityUser))
                // The user class carries all columns of AspNetUsers: no base row type, no discriminator.
                modelBuilder.Ignore<IdentityUser>();

            var usuario = modelBuilder.Entity<TUser>().ToTable("AspNetUsers");
            usuario.HasKey(u => u.Id);
            usuario.Property(u => u.UserName).IsRequired().HasMaxLength(256);
            usuario.Property(u => u.Email).HasMaxLength(256);
            usuario.HasMany(u => u.Roles).WithRequired().HasForeignKey(ur => ur.UserId);
            usuario.HasMany(u => u.Claims).WithRequired().HasForeignKey(uc => uc.UserId);
            usuario.HasMany(u => u.Logins).WithRequired().HasForeignKey(ul => ul.UserId);

            modelBuilder.Entity<IdentityUserRole>().HasKey(ur => new { ur.UserId, ur.RoleId }).ToTable("AspNetUserRoles");
            modelBuilder.Entity<IdentityUserLogin>().HasKey(ul => new { ul.LoginProvider, ul.ProviderKey, ul.UserId }).ToTable("AspNetUserLogins");
            modelBuilder.Entity<IdentityUserClaim>().HasKey(uc => uc.Id).ToTable("AspNetUserClaims");

            var papel = modelBuilder.Entity<IdentityRole>().ToTable("AspNetRoles");
            papel.HasKey(r => r.Id);
            papel.Property(r => r.Name).IsRequired().HasMaxLength(256);
            papel.HasMany(r => r.Users).WithRequired().HasForeignKey(ur => ur.RoleId);
        }
    }
}
