/*
 * Entity for the Bi.DashboardTabItemPivotColunasLinhas table: one named pivot entry of a dashboard
 * item, with a Tipo byte, linked through DashboardTabItemID.
 */
namespace Models.Bi
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Bi.DashboardTabItemPivotColunasLinhas")]
    public class DashboardTabItemPivotColunasLinhas
    {
        /// <summary>
        /// Empty parameterless constructor; it initializes nothing.
        /// </summary>
        public DashboardTabItemPivotColunasLinhas()
        {
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long DashboardTabItemID { get; set; }
        public string Nome { get; set; }
        public byte Tipo { get; set; }
    }
}
