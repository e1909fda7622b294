/*
 * Entity Framework 6 context over the manager database. It exposes devices, companies,
 * establishments and their reconciliation settings, messenger queues and logs, jobs and their
 * messages, menus and the fiscal document queue. It is built from a caller-supplied connection
 * string or name. Like the reconciliation context, it neither initializes the schema nor
 * pluralizes table names.
 */
namespace Models.Bancos.Gerenciador
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.ModelConfiguration.Conventions;

    public partial class EntitiesGerenciadorContext : DbContext
    {
        public EntitiesGerenciadorContext(string cnx)
            : base(cnx)
        {
            // Null initializer: the existing database is used as it is, with no creation and no
            // model check.
            Database.SetInitializer<EntitiesGerenciadorContext>(null);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Tables are named exactly like the classes, e.g. Empresa rather than a pluralized
            // form.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            base.OnModelCreating(modelBuilder);
        }

        public DbSet<Dispositivo> Dispositivo { get; set; }
        public DbSet<Empresa> Empresa { get; set; }
        public DbSet<Estabelecimento> Estabelecimento { get; set; }
        public DbSet<EstabelecimentoConciliacao> EstabelecimentoConciliacao { get; set; }
        public DbSet<Mensageiro> Mensageiro { get; set; }
        public DbSet<MensageiroDestino> MensageiroDestino { get; set; }
        public DbSet<MensageiroLog> MensageiroLog { get; set; }
        public DbSet<CargaTrabalho> CargaTrabalho { get; set; }
        public DbSet<CargaTrabalhoMensagem> CargaTrabalhoMensagem { get; set; }
        public DbSet<Menu> Menu { get; set; }
        public DbSet<DocumentoFiscalFila> DocumentoFiscalFila { get; set; }
    }
}
