// Stand-in for the provider services of EntityFramework6.Npgsql (not served by the registry): EF6's
// entry point for PostgreSQL. It makes the commands for EF's command trees, gives the manifest, and
// creates, finds and drops the database, writing the schema (schemas, tables, keys, foreign keys)
// from the store model.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Npgsql
{
    public sealed class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        public const string ManifestToken = "15";

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var generator = new NpgsqlSqlGenerator(commandTree);
            var command = new NpgsqlCommand(generator.Sql);
            foreach (var p in generator.Parameters) command.Parameters.Add(p);
            return CreateCommandDefinition(command);
        }

        /// <summary>
        /// The token is fixed and the connection is ignored in this stub, unlike the real provider,
        /// which opens the connection and builds the token from the server's version.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) => ManifestToken;

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => new NpgsqlProviderManifest(manifestToken);

        protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection)
        {
            return string.Join(";\n", Ddl(storeItemCollection)) + ";\n";
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            if (!DbDatabaseExists(connection, commandTimeout, storeItemCollection))
                Admin(connection, commandTimeout, "CREATE DATABASE " + NpgsqlSqlGenerator.Quote(Builder(connection).Database));
            Run(connection, commandTimeout, DbCreateDatabaseScript(ManifestToken, storeItemCollection));
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            try
            {
                using (var c = new NpgsqlConnection(connection.ConnectionString)) c.Open();
                return true;
            }
            catch (PostgresException e) when (e.SqlState == "3D000") // invalid_catalog_name: no such database
            {
                return false;
            }
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            NpgsqlConnection.ClearPool((NpgsqlConnection)connection);
            Admin(connection, commandTimeout, "DROP DATABASE IF EXISTS " + NpgsqlSqlGenerator.Quote(Builder(connection).Database) + " WITH (FORCE)");
        }

        static NpgsqlConnectionStringBuilder Builder(DbConnection connection) => new NpgsqlConnectionStringBuilder(connection.ConnectionString);

        /// <summary>Runs a statement on the server's maintenance database (for CREATE/DROP DATABASE).</summary>
        static void Admin(DbConnection connection, int? timeout, string sql)
        {
            var b = Builder(connection);
            b.Database = "postgres";
            b.Pooling = false;
            using (var c = new NpgsqlConnection(b.ConnectionString))
            {
                c.Open();
                Execute(c, timeout, sql);
            }
        }

        static void Run(DbConnection connection, int? timeout, string sql)
        {
            bool open = connection.State == System.Data.ConnectionState.Open;
            if (!open) connection.Open();
            try { Execute(connection, timeout, sql); }
            finally { if (!open) connection.Close(); }
        }

        static void Execute(DbConnection c, int? timeout, string sql)
        {
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                if (timeout.HasValue) cmd.CommandTimeout = timeout.Value;
                cmd.ExecuteNonQuery();
            }
        }

        // ---- DDL from the store model --------------------------------------------------------

        static IEnumerable<string> Ddl(StoreItemCollection store)
        {
            var sets = store.GetItems<EntityContainer>().SelectMany(c => c.BaseEntitySets).ToList();
            var entitySets = sets.OfType<EntitySet>().Where(s => s.DefiningQuery == null).ToList();
            foreach (var schema in entitySets.Select(s => s.Schema).Where(s => !string.IsNullOrEmpty(s)).Distinct())
                yield return "CREATE SCHEMA IF NOT EXISTS " + NpgsqlSqlGenerator.Quote(schema);
            foreach (var set in entitySets)
            {
                var type = set.ElementType;
                var lines = type.Properties.Select(Column).ToList();
                lines.Add("PRIMARY KEY (" + Names(type.KeyMembers) + ")");
                yield return "CREATE TABLE " + NpgsqlSqlGenerator.TableName(set) + " (\n  " + string.Join(",\n  ", lines) + "\n)";
            }
            foreach (var set in sets.OfType<AssociationSet>())
            {
                var c = set.ElementType.Constraint;
                if (c == null) continue;
                var principal = set.AssociationSetEnds[c.FromRole.Name].EntitySet;
                var dependent = set.AssociationSetEnds[c.ToRole.Name].EntitySet;
                yield return "ALTER TABLE " + NpgsqlSqlGenerator.TableName(dependent) + " ADD CONSTRAINT "
                    + NpgsqlSqlGenerator.Quote(Short("FK_" + set.Name)) + " FOREIGN KEY (" + Names(c.ToProperties) + ") REFERENCES "
                    + NpgsqlSqlGenerator.TableName(principal) + " (" + Names(c.FromProperties) + ")"
                    + (c.FromRole.DeleteBehavior == OperationAction.Cascade ? " ON DELETE CASCADE" : "");
            }
        }

        static string Names(IEnumerable<EdmMember> members) => string.Join(", ", members.Select(m => NpgsqlSqlGenerator.Quote(m.Name)));

        /// <summary>PostgreSQL cuts names at 63 bytes; longer ones keep a hash so two of them never meet.</summary>
        static string Short(string name)
        {
            if (Encoding.UTF8.GetByteCount(name) <= 63) return name;
            using (var md5 = MD5.Create())
            {
                var hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(name))).Replace("-", "").Substring(0, 8);
                return name.Substring(0, 50) + "_" + hash;
            }
        }

        static string Column(EdmProperty p)
        {
            var storeName = p.TypeUsage.EdmType.Name;
            var row = NpgsqlProviderManifest.Types.First(t => t[0] == storeName);
            var type = row[2];
            var len = NpgsqlProviderManifest.Facet(p.TypeUsage, "MaxLength");
            switch (row[3])
            {
                case "len": type = len == null ? "text" : type + "(" + len + ")"; break;
                case "fixlen": type += "(" + (len ?? 1) + ")"; break;
                case "dec":
                    var prec = NpgsqlProviderManifest.Facet(p.TypeUsage, "Precision");
                    if (prec != null) type += "(" + prec + "," + (NpgsqlProviderManifest.Facet(p.TypeUsage, "Scale") ?? 0) + ")";
                    break;
            }
            var sql = NpgsqlSqlGenerator.Quote(p.Name) + " " + type;
            if (p.StoreGeneratedPattern == StoreGeneratedPattern.Identity)
                sql += row[1] == "Guid" ? " DEFAULT gen_random_uuid()"
                     : row[1] == "DateTime" ? " DEFAULT LOCALTIMESTAMP"
                     : " GENERATED BY DEFAULT AS IDENTITY";
            return sql + (p.Nullable ? " NULL" : " NOT NULL");
        }
    }
}
