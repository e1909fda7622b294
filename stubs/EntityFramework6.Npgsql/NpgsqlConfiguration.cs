// Stand-in for the EF6 registration of EntityFramework6.Npgsql (not served by the registry): puts the
// provider, the ADO.NET factory, a connection factory and a table check under the name "Npgsql".
// Code form: [DbConfigurationType(typeof(Npgsql.NpgsqlConfiguration))] on a context, or
// DbConfiguration.SetConfiguration(new Npgsql.NpgsqlConfiguration()) before the first context.
// App.config form:
//   <entityFramework>
//     <providers><provider invariantName="Npgsql" type="Npgsql.NpgsqlServices, EntityFramework6.Npgsql" /></providers>
//   </entityFramework>
//   <system.data><DbProviderFactories><remove invariant="Npgsql" />
//     <add name="Npgsql" invariant="Npgsql" description="PostgreSQL" type="Npgsql.NpgsqlFactory, Npgsql" />
//   </DbProviderFactories></system.data>
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace Npgsql
{
    public class NpgsqlConfiguration : DbConfiguration
    {
        public NpgsqlConfiguration()
        {
            SetProviderServices("Npgsql", NpgsqlServices.Instance);
            SetProviderFactory("Npgsql", NpgsqlFactory.Instance);
            SetDefaultConnectionFactory(new NpgsqlConnectionFactory());
            SetTableExistenceChecker("Npgsql", new NpgsqlTableExistenceChecker());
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

    /// <summary>Tells EF whether any of the model's tables is in the database, so an empty database gets the schema.</summary>
    public class NpgsqlTableExistenceChecker : TableExistenceChecker
    {
        public override bool AnyModelTableExistsInDatabase(ObjectContext context, DbConnection connection, IEnumerable<EntitySet> modelTables, string edmMetadataContextTableName)
        {
            var names = modelTables.Select(t => (t.Schema ?? "public") + "." + GetTableName(t)).ToArray();
            if (names.Length == 0) return false;
            bool open = connection.State == System.Data.ConnectionState.Open;
            if (!open) connection.Open();
            try
            {
                using (var cmd = (NpgsqlCommand)connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema || '.' || table_name = ANY(@names)";
                    cmd.Parameters.AddWithValue("names", names);
                    return (long)cmd.ExecuteScalar() > 0;
                }
            }
            finally { if (!open) connection.Close(); }
        }
    }
}
