/*
 * Entity Framework mapping of a tax group in Fiscal.GrupoTributacao: a name and a status byte
 * stored per company. The TrackChanges attribute hands the change-tracking code a display label
 * and a path string for this type, and SkipTracking(false) on Status is read by that same code.
 * Two NotMapped properties show Inclusao and Edicao as day-first text and parse such text back.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    /// <summary>
    /// Summary description for GrupoTributacao
    /// </summary>
    [TrackChanges("Grupo de Tributação", "Fiscal/GrupoTributacao")]
    [Table("Fiscal.GrupoTributacao")]
    public class GrupoTributacao
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        /// <summary>
        /// Nome must be present and at most 80 characters long. Display sets only a Description, so
        /// the length message falls back to the property name: "Limite do campo Nome é 80
        /// caracteres".
        /// </summary>
        [Required()]
        [Display(Description = "Nome")]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }


        [SkipTracking(false)]
        public byte Status { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }

        #region Campos Fora do Padrão do Database

        #region Data
        [NotMapped]
        public string InclusaoFormatado
        {
            // Same day-first display format as the other fiscal models; the setter parses it as
            // pt-BR (day first) whatever the culture and returns DateTime.MinValue for null.
            get { return this.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            // This is the same round trip for Edicao. Text holding only day, month and year parses
            // to midnight of that day.
            get { return this.Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
        #endregion

        #endregion
    }
}
