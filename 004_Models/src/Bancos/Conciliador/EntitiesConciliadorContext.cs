/*
 * Entity Framework 6 context over the iFood reconciliation tables, with one DbSet per entity class
 * in this namespace. It opens against a connection string or name passed in by the caller. Table
 * names are taken from the class names unchanged, and the context never creates or migrates the
 * schema, so the tables must already exist in the database.
 */
namespace Models.Bancos.Conciliador
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.ModelConfiguration.Conventions;
    using Models.Bancos.Conciliador;

    public partial class EntitiesConciliadorContext : DbContext
    {
        public EntitiesConciliadorContext(string cnx)
            : base(cnx)
        {
            // Passing null turns off the database initializer for this context type. Opening the
            // context then neither creates the database nor checks the model against it, so schema
            // changes have to be made in the database itself.
            Database.SetInitializer<EntitiesConciliadorContext>(null);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // With this convention removed, each entity maps to a table named exactly like its
            // class, e.g. IfoodPeriod maps to table IfoodPeriod.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            base.OnModelCreating(modelBuilder);
        }

        public DbSet<IfoodPeriodo> IfoodPeriodo { get; set; }
        public DbSet<IfoodSales> IfoodSales { get; set; }
        public DbSet<IfoodSalesAdjustments> IfoodSalesAdjustments { get; set; }
        public DbSet<IfoodSalesBenefits> IfoodSalesBenefits { get; set; }
        public DbSet<IfoodAdjustmentsBenefits> IfoodAdjustmentsBenefits { get; set; }
        public DbSet<IfoodCancellations> IfoodCancellations { get; set; }
        public DbSet<IfoodChargeCancellations> IfoodChargeCancellations { get; set; }
        public DbSet<IfoodIncomeTaxes> IfoodIncomeTaxes { get; set; }
        public DbSet<IfoodMaintenanceFees> IfoodMaintenanceFees { get; set; }
        public DbSet<IfoodOccurences> IfoodOccurences { get; set; }
        public DbSet<IfoodPaymentDetails> IfoodPaymentDetails { get; set; }
        public DbSet<IfoodPayments> IfoodPayments { get; set; }
        public DbSet<IfoodPeriod> IfoodPeriod { get; set; }
    }
}
