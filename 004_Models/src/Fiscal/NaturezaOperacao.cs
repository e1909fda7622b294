/*
 * Entity Framework mapping of an operation-nature entry in Fiscal.NaturezaOperacao. It holds a
 * required code of up to 80 characters and a required description, tied to a company through
 * EmpresaID and the Empresa navigation. TrackChanges gives the change-tracking code a label and
 * path for this type. The NotMapped Formatado properties show and read Inclusao and Edicao as
 * day-first text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    /// <summary>
    /// Natureza da Operação
    /// </summary>
    [TrackChanges("Natureza da Operação", "Fiscal/NaturezaOperacao")]
    [Table("Fiscal.NaturezaOperacao")]
    public class NaturezaOperacao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        /// <summary>
        /// Codigo has no Display attribute, so an over-long value fails with "Limite do campo
        /// Codigo é 80 caracteres", using the property name.
        /// </summary>
        [Required()]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Codigo { get; set; }

        [Required()]
        [Display(Name = "Descrição", Description = "Descrição")]
        public string Descricao { get; set; }

        public int EmpresaID { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }

        #region Campos Fora do Padrão do Database

        #region Data
        [NotMapped]
        public string InclusaoFormatado
        {
            // Same format and parsing behaviour as the other models; the setter reads pt-BR (day
            // first) whatever the server culture.
            get { return this.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            // This is the same round trip for Edicao: the getter keeps seconds but drops
            // milliseconds.
            get { return this.Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
        #endregion

        #endregion
    }
}
