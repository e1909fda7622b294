/*
 * Entity mapped to Bi.DashboardTabItemCampo. It links one DashboardTabItem to one
 * DashboardResultadoCampo through the two IDs and adds per-item settings such as display name,
 * sequence, grouping, format and width. It owns alert rows and calculation rows, and the alert
 * rows also carry a DashboardResultadoCampoID of their own.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Bi
{
    using System;
    using System.Collections.Generic;
    
    [Table("Bi.DashboardTabItemCampo")]
    public partial class DashboardTabItemCampo
    {
        public DashboardTabItemCampo()
        {
            // Both child sets start empty, so alerts and calculations can be added to a new field
            // before it is saved.
            this.DashboardTabItemCampoAlerta = new HashSet<DashboardTabItemCampoAlerta>();
            this.DashboardTabItemCalculo = new HashSet<DashboardTabItemCalculo>();
        }
    
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long DashboardTabItemID { get; set; }
        public long DashboardResultadoCampoID { get; set; }
        public string NomeExibir { get; set; }
        public byte Sequencia { get; set; }
        public bool NaoMostrarResumo { get; set; }
        public byte Agrupamento { get; set; }
        public byte Formato { get; set; }
        public byte Width { get; set; }
        public bool Agrupar { get; set; }
        public byte AgruparTipo { get; set; }
    
        public virtual DashboardTabItem DashboardTabItem { get; set; }
        public virtual DashboardResultadoCampo DashboardResultadoCampo { get; set; }
        public virtual ICollection<DashboardTabItemCampoAlerta> DashboardTabItemCampoAlerta { get; set; }
        public virtual ICollection<DashboardTabItemCalculo> DashboardTabItemCalculo { get; set; }

        /// <summary>
        /// This string is not stored, unlike the numeric DashboardResultadoCampoID, and stays null
        /// after loading unless code sets it.
        /// </summary>
        [NotMapped]
        public string DashboardResultadoCampoGUID { get; set; }
    }
}
