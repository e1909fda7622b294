/*
 * Entity for the Bi.DashboardTabItemModelo table: a model of a dashboard tab item. It holds a
 * type, a grouping, a manual decimal value, a display name and an optional result field, and owns
 * its calculation terms as a child collection.
 */
namespace Models.Bi
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Bi.DashboardTabItemModelo")]
    public class DashboardTabItemModelo
    {
        public DashboardTabItemModelo()
        {
            // Starts empty, so calculation terms can be added to a new model before EF loads any.
            this.DashboardTabItemCalculo = new HashSet<DashboardTabItemCalculo>();
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long DashboardTabItemID { get; set; }
        /// <summary>
        /// Optional, so a model need not point at a result field.
        /// </summary>
        public Nullable<long> DashboardResultadoCampoID { get; set; }
        public byte Tipo { get; set; }
        public byte Agrupamento { get; set; }
        public decimal ValorManual { get; set; }
        public string NomeExibir { get; set; }

        public virtual DashboardTabItem DashboardTabItem { get; set; }
        public virtual DashboardResultadoCampo DashboardResultadoCampo { get; set; }

        public virtual ICollection<DashboardTabItemCalculo> DashboardTabItemCalculo { get; set; }

        /// <summary>
        /// Not stored; holds the result field GUID as text beside the numeric
        /// DashboardResultadoCampoID.
        /// </summary>
        [NotMapped]
        public string DashboardResultadoCampoGUID { get; set; }
    }
}
