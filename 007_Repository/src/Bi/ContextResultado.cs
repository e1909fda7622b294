/*
 * Entity Framework context that exposes the dashboard result and tab-item entities as queryable
 * sets over a database whose connection the caller supplies.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using Models.Bi;

namespace Repository.Bi
{
    public class ContextResultado : DbContext
    {
        /// <summary>
        /// The string goes unchanged to the DbContext base, which accepts either a full connection
        /// string or a configured connection name.
        /// </summary>
        public ContextResultado(string cnx) : base(cnx) {
            // A null initializer stops Entity Framework from creating or checking the schema, so
            // the database must already match these entity mappings; the setting applies to the
            // whole context type.
            Database.SetInitializer<ContextResultado>(null);
        }

        /// <summary>
        /// Each set maps one Models.Bi entity type to its table.
        /// </summary>
        public virtual DbSet<DashboardResultado> DashboardResultado { get; set; }
        public virtual DbSet<DashboardResultadoCampo> DashboardResultadoCampo { get; set; }
        public virtual DbSet<DashboardResultadoFiltro> DashboardResultadoFiltro { get; set; }
        public virtual DbSet<DashboardResultadoJoin> DashboardResultadoJoin { get; set; }
        public virtual DbSet<DashboardTabItem> DashboardTabItem { get; set; }
        public virtual DbSet<DashboardTabItemCalculo> DashboardTabItemCalculo { get; set; }
        public virtual DbSet<DashboardTabItemCampo> DashboardTabItemCampo { get; set; }
        public virtual DbSet<DashboardTabItemCampoAlerta> DashboardTabItemCampoAlerta { get; set; }
        public virtual DbSet<DashboardTabItemFiltro> DashboardTabItemFiltro { get; set; }
        public virtual DbSet<DashboardTabItemModelo> DashboardTabItemModelo { get; set; }
        public virtual DbSet<DashboardTabItemPivotColunasLinhas> DashboardTabItemPivotColunasLinhas { get; set; }
        public virtual DbSet<DashboardTabItemWidget> DashboardTabItemWidget { get; set; }
    }
}
