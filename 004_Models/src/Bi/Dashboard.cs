/*
 * Entity mapped to table Bi.Dashboard: a row with a GUID and Inclusao and Edicao timestamps,
 * linked to one MenuBi through MenuBiID. It owns the DashboardTab rows whose DashboardID points
 * back at it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Bi
{
    [Table("Bi.Dashboard")]
    public partial class Dashboard
    {
        public Dashboard()
        {
            // The tab set starts empty, so tabs can be added to a new dashboard without a null
            // check.
            this.DashboardTab = new HashSet<DashboardTab>();
        }
    
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long MenuBiID { get; set; }
    
        public virtual MenuBi MenuBi { get; set; }
        public virtual ICollection<DashboardTab> DashboardTab { get; set; }
    }
}
