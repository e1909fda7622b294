/*
 * Builds the PostgreSQL database shared by the TillDatabase collection. xUnit creates the fixture
 * once for the collection. Its constructor drops and recreates the database named by the
 * EntitiesContext connection string, then runs the schema file on the new database. When
 * ENTERPRISE_SCHEMA_WRITE is 1, it first rewrites that file with Esquema, which SchemaTests also
 * compare against the file.
 */
using System;
using System.Configuration;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using Models;
using Npgsql;
using ViewModels.PDV;
using Xunit;

namespace Enterprise.Tests.TillDatabase
{
    /// <summary>One database for the classes that use it: they run one after the other.</summary>
    [CollectionDefinition("TillDatabase")]
    public class TillDatabaseCollection : ICollectionFixture<EntitiesDatabase> { }

    /// <summary>
    /// Makes the tests' database (App.config's EntitiesContext) afresh from the shipped schema,
    /// 004_Models/sql/schema.sql. With ENTERPRISE_SCHEMA_WRITE=1 it first rewrites that file from the model.
    /// </summary>
    public class EntitiesDatabase
    {

        /// <summary>
        /// Found by walking up from the test binaries to the folder that holds Enterprise.sln.
        /// </summary>
        public static readonly string Arquivo = Path.Combine(Raiz(), "004_Models", "sql", "schema.sql");

        public EntitiesDatabase()
        {
            if (Environment.GetEnvironmentVariable("ENTERPRISE_SCHEMA_WRITE") == "1")
                File.WriteAllText(Arquivo, Esquema());

            var cs = new NpgsqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString);
            var nome = cs.Database;
            // A database cannot be dropped or created over a connection to itself, so these
            // statements run from the postgres database.
            cs.Database = "postgres";
            using (var cnn = new NpgsqlConnection(cs.ConnectionString))
            {
                cnn.Open();
                // WITH (FORCE) closes other sessions still on the database, which would otherwise
                // block the drop.
                Executar(cnn, "DROP DATABASE IF EXISTS \"" + nome + "\" WITH (FORCE)");
                Executar(cnn, "CREATE DATABASE \"" + nome + "\"");
            }
            cs.Database = nome;
            using (var cnn = new NpgsqlConnection(cs.ConnectionString))
            {
                cnn.Open();
                // The whole file runs as one command, so its statements run in file order.
                Executar(cnn, File.ReadAllText(Arquivo));
            }
        }

        /// <summary>The schema as the model makes it through the provider, and the version it stands at.</summary>
        public static string Esquema()
        {
            using (var ctx = new EntitiesContext())
            {
                // The INSERT below records this version, from the last AtualizacaoPDV item with
                // Prioridade 0, in Gerencia.Instrucoes, so the new database reports that version.
                var versao = new AtualizacaoPDV().itens.Last(x => x.Prioridade == 0).Versao;
                return "-- The till's database (PostgreSQL), made from Models.EntitiesContext through the EF6 provider.\n"
                    + "-- Rewrite it with ENTERPRISE_SCHEMA_WRITE=1 on the tests (tests/Enterprise.Tests/Database).\n"
                    + "-- The last line records the version it stands at: ViewModels.PDV.AtualizacaoPDV's last item.\n"
                    + ((IObjectContextAdapter)ctx).ObjectContext.CreateDatabaseScript()
                    + "INSERT INTO \"Gerencia\".\"Instrucoes\" (\"GUID\", \"Inclusao\", \"Edicao\", \"Titulo\", \"Descricao\", \"Versao\") "
                    + "VALUES (gen_random_uuid(), now(), now(), 'Atualização PDV', 'Esquema (004_Models/sql/schema.sql)', " + versao + ");\n";
            }
        }

        static void Executar(NpgsqlConnection cnn, string sql)
        {
            using (var cmd = new NpgsqlCommand(sql, cnn)) cmd.ExecuteNonQuery();
        }

        static string Raiz()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Enterprise.sln"))) dir = dir.Parent;
            return dir.FullName;
        }
    }
}
