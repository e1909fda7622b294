// Stand-in for the EF6 registration of EntityFramework6.Npgsql (not served by the registry): puts the
// provider, the ADO.NET factory and a connection factory under the name "Npgsql".
// Code form: [DbConfigurationType(typeof(Npgsql.NpgsqlConfiguration))] on a context, or
// DbConfiguration.SetConfiguration(new Npgsql.NpgsqlConfiguration()) before the first context.
// App.config form:
//   <entityFramework>
//     <defaultConnectionFactory type="Npgsql.NpgsqlConnectionFactory, EntityFramework6.Npgsql" />
//     <providers><provider invariantName="Npgsql" type="Npgsql.NpgsqlServices, EntityFramework6.Npgsql" /></providers>
//   </entityFramework>
//   <system.data><DbProviderFactories><remove invariant="Npgsql" />
//     <add name="Npgsql" invariant="Npgsql" description="PostgreSQL" type="Npgsql.NpgsqlFactory, Npgsql" />
//   </DbProviderFactories></system.data>
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace Npgsql
{
    public class NpgsqlConfiguration : DbConfiguration
    {
        public NpgsqlConfiguration()
        {
            SetProviderServices("Npgsql", NpgsqlServices.Instance);
            SetProviderFactory("Npgsql", NpgsqlFactory.Instance);
            SetDefaultConnectionFactory(new NpgsqlConnectionFactory());
        }
    }

    /// <summary>Makes a connection from a full connection string, or from a database name on the server that BaseConnectionString names.</summary>
    public class NpgsqlConnectionFactory : IDbConnectionFactory
    {
        public string BaseConnectionString { get; set; } = "Host=127.0.0.1;Port=55432;Username=enterprise;Password=enterprise";

        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            if (nameOrConnectionString.Contains("=")) return new NpgsqlConnection(nameOrConnectionString);
            return new NpgsqlConnection(new NpgsqlConnectionStringBuilder(BaseConnectionString) { Database = nameOrConnectionString }.ConnectionString);
        }
    }
}
