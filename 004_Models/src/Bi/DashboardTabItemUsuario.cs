/*
 * Entity for the Bi.DashboardTabItemUsuario table, holding a user's size, position and column
 * widths for one dashboard item. The chart size is derived by taking 30 off each stored dimension
 * and is not persisted.
 */
namespace Models.Bi
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Bi.DashboardTabItemUsuario")]
    public class DashboardTabItemUsuario
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long DashboardTabItemID { get; set; }
        public string UsuarioId { get; set; }
        public int Largura { get; set; }
        public int Altura { get; set; }

        /// <summary>
        /// E.g. Largura 400 gives 370; a Largura below 30 gives a negative width.
        /// </summary>
        [NotMapped]
        public int LarguraGrafico { get { return Largura - 30; } }

        [NotMapped]
        public int AlturaGrafico { get { return Altura - 30; } }

        public int Left { get; set; }
        public int Top { get; set; }
        /// <summary>
        /// All column widths are kept together in one string.
        /// </summary>
        public string ColunasLargura { get; set; }
    }
}
