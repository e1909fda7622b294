/*
 * Maps two tables in different schemas, clients in dbo and their sales in Movimentacao, joined by
 * the ClienteID foreign key, for the provider tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using Npgsql;

namespace Enterprise.Tests.Provider
{
    /// <summary>A small model of the tests' own, on a database of its own, to try the EF6 provider on PostgreSQL.</summary>
    public class ProviderContext : DbContext
    {
        /// <summary>
        /// A null initializer stops EF from creating or checking the database on first use; the
        /// test fixture creates it instead.
        /// </summary>
        static ProviderContext() { Database.SetInitializer<ProviderContext>(null); }

        /// <summary>
        /// Passing true lets the context own and dispose the connection it is given.
        /// </summary>
        public ProviderContext() : base(new NpgsqlConnection(ConnectionString), true) { }

        /// <summary>
        /// Keeps the host and login from ENTERPRISE_PG, or from a local default, but always swaps
        /// in its own database name. That way the fixture drops a separate database, not the one
        /// named in the setting.
        /// </summary>
        public static string ConnectionString => new NpgsqlConnectionStringBuilder(
            Environment.GetEnvironmentVariable("ENTERPRISE_PG") ?? "Host=127.0.0.1;Port=55432;Database=enterprise;Username=enterprise;Password=enterprise")
            { Database = "enterprise_provider_test" }.ConnectionString;

        public DbSet<Cliente> Cliente { get; set; }
        public DbSet<Venda> Venda { get; set; }
    }

    [Table("Cliente", Schema = "dbo")]
    public class Cliente
    {
        public long ClienteID { get; set; }
        [Required, StringLength(60)]
        public string Nome { get; set; }
        public DateTime Cadastro { get; set; }
        public bool Ativo { get; set; }
        public byte Tipo { get; set; }
        public Guid Codigo { get; set; }
        public TimeSpan? Horario { get; set; }
        /// <summary>
        /// Initialized so that sales can be added before the client is saved.
        /// </summary>
        public virtual ICollection<Venda> Vendas { get; set; } = new List<Venda>();
    }

    [Table("Venda", Schema = "Movimentacao")]
    public class Venda
    {
        public long VendaID { get; set; }
        public long ClienteID { get; set; }
        public virtual Cliente Cliente { get; set; }
        public decimal Total { get; set; }
        public DateTime Data { get; set; }
        public DateTime? Cancelada { get; set; }
        public string Observacao { get; set; }
    }
}
