/*
 * Entity mapped to Bi.DashboardTab: a titled tab with a Tipo byte inside one Dashboard, found
 * through DashboardID. It owns the DashboardTabItem rows placed on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Bi
{
    [Table("Bi.DashboardTab")]
    public partial class DashboardTab
    {
        public DashboardTab()
        {
            this.DashboardTabItem = new HashSet<DashboardTabItem>();
        }
    
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long DashboardID { get; set; }
        public string Titulo { get; set; }
        public byte Tipo { get; set; }
    
        public virtual Dashboard Dashboard { get; set; }
        public virtual ICollection<DashboardTabItem> DashboardTabItem { get; set; }

        /// <summary>
        /// MenuGuid is a plain settable string that is not stored in Bi.DashboardTab. The database
        /// never fills it, so it stays null after loading until code sets it.
        /// </summary>
        [NotMapped]
        public string MenuGuid { get; set; }
    }
}
