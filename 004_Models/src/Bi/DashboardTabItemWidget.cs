/*
 * Entity for the Bi.DashboardTabItemWidget table: a widget with three title slots. Each slot has
 * the same group of columns: text, type, optional result field ID and name, color, icon and icon
 * position, bold flag and grouping. Each slot also has a navigation to its
 * DashboardResultadoCampo. It also has value, style and field GUID properties that are not stored
 * and must be set in memory.
 */
namespace Models.Bi
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Bi.DashboardTabItemWidget")]
    public class DashboardTabItemWidget
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long DashboardTabItemID { get; set; }

        public string Titulo1 { get; set; }
        public byte Titulo1Tipo { get; set; }
        /// <summary>
        /// Nullable; by EF convention it is the foreign key behind the Titulo1Campo navigation, and
        /// Titulo2CampoID and Titulo3CampoID play the same role for their slots.
        /// </summary>
        public Nullable<long> Titulo1CampoID { get; set; }
        /// <summary>
        /// Stored field name beside the ID; nothing in this class keeps it in step with the linked
        /// field.
        /// </summary>
        public string Titulo1CampoNome { get; set; }

        public string Titulo1Cor { get; set; }
        public string Titulo1Icon { get; set; }
        public byte Titulo1IconPosicao { get; set; }
        public bool Titulo1Negrito { get; set; }
        public byte Titulo1Agrupamento { get; set; }




        public string Titulo2 { get; set; }
        public byte Titulo2Tipo { get; set; }
        public Nullable<long> Titulo2CampoID { get; set; }
        public string Titulo2CampoNome { get; set; }

        public string Titulo2Cor { get; set; }
        public string Titulo2Icon { get; set; }
        public byte Titulo2IconPosicao { get; set; }
        public bool Titulo2Negrito { get; set; }
        public byte Titulo2Agrupamento { get; set; }




        public string Titulo3 { get; set; }
        public byte Titulo3Tipo { get; set; }
        public Nullable<long> Titulo3CampoID { get; set; }
        public string Titulo3CampoNome { get; set; }

        public string Titulo3Cor { get; set; }
        public string Titulo3Icon { get; set; }
        public byte Titulo3IconPosicao { get; set; }
        public bool Titulo3Negrito { get; set; }
        public byte Titulo3Agrupamento { get; set; }


        /// <summary>
        /// The three slot navigations all point at the DashboardResultadoCampo type, one per slot.
        /// </summary>
        public virtual DashboardTabItem DashboardTabItem { get; set; }
        public virtual DashboardResultadoCampo Titulo1Campo { get; set; }
        public virtual DashboardResultadoCampo Titulo2Campo { get; set; }
        public virtual DashboardResultadoCampo Titulo3Campo { get; set; }

        /// <summary>
        /// Not stored; the decimal shown for slot 1 starts at 0 and must be set after loading, as
        /// must slots 2 and 3.
        /// </summary>
        [NotMapped]
        public decimal Titulo1Valor { get; set; }
        [NotMapped]
        public decimal Titulo2Valor { get; set; }
        [NotMapped]
        public decimal Titulo3Valor { get; set; }

        /// <summary>
        /// Not stored; a style string for each slot, null until set.
        /// </summary>
        [NotMapped]
        public string Titulo1Style { get; set; }
        [NotMapped]
        public string Titulo2Style { get; set; }
        [NotMapped]
        public string Titulo3Style { get; set; }





        /// <summary>
        /// Not stored; each slot's field GUID as text, separate from its numeric CampoID column.
        /// </summary>
        [NotMapped]
        public string Titulo1CampoGUID { get; set; }

        [NotMapped]
        public string Titulo2CampoGUID { get; set; }

        [NotMapped]
        public string Titulo3CampoGUID { get; set; }
    }
}
