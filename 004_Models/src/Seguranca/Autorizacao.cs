/*
 * Entity Framework maps this class to one grant row. It joins a permission group, which is an
 * Identity role with a string key, to an Autorizavel with an int key. The Formatado properties let
 * screens read and write the two timestamps as pt-BR text.
 */
namespace Models.Seguranca
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Grant of one Autorizavel to a permission group; the group's Id is kept in column
    /// AspNetRolesId and the screen key is copied into AutorizavelChave.
    /// </summary>
    [Table("Seguranca.Autorizacao")]
    public class Autorizacao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        [Column("AspNetRolesId")]
        public string GrupoId { get; set; }
        public string AutorizavelChave { get; set; }
        public int AutorizavelID { get; set; }

        /// <summary>
        /// The name GrupoId fits none of EF's naming conventions for this navigation, so the
        /// attribute is what pairs them.
        /// </summary>
        [ForeignKey("GrupoId")]
        public virtual GrupoPermissao GrupoPermissao { get; set; }
        public virtual Autorizavel Autorizavel { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            // The getter writes, for example, 5 March 2024 14:07:09 as "05/03/2024 14:07:09". The
            // setter reads text with pt-BR rules, day first, so that text round-trips. A null
            // string sets DateTime.MinValue, and unparsable text throws a FormatException.
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
    }
}
