/*
 * Maps a Tributo record of one company to Fiscal.Tributo. Each of the three classifying bytes,
 * Tipo, Especie and Competencia, carries a SkipTracking tag naming its enum type and has a
 * NotMapped property that turns the byte into text through GenericEnum. Two more NotMapped strings
 * format Inclusao and Edicao and parse text back into them.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using Enumerador.Fiscal;
using Enumerador;

namespace Models.Fiscal
{
    #region Tributo
    [TrackChanges("Tributo", "Fiscal/Tributo")]
    [Table("Fiscal.Tributo")]
    public class Tributo
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }

        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        /// <summary>
        /// Required on a byte never fails, because a byte is never null. A Tipo of 0 passes
        /// validation.
        /// </summary>
        [Required]
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Enumerador, typeof(TributoTipo))]
        public byte Tipo { get; set; }

        [Required]
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Enumerador, typeof(TributoEspecie))]
        [Display(Description = "Espécie")]
        public byte Especie { get; set; }

        [Required]
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Enumerador, typeof(TributoCompetencia))]
        [Display(Description = "Competência")]
        public byte Competencia { get; set; }

        [SkipTracking(false)]
        public byte Status { get; set; }

        //NAVEGAÇÃO

        public virtual Models.dbo.Empresa Empresa { get; set; }

        /// <summary>
        /// Each name property from here down is computed on every read and has no setter, so it
        /// always matches the byte it reads.
        /// </summary>
        [NotMapped]
        public string TipoNome { get { return GenericEnum<TributoTipo>.GetDescription(Tipo); } }

        [NotMapped]
        public string EspecieNome { get { return GenericEnum<TributoEspecie>.GetDescription(Especie); } }

        [NotMapped]
        public string CompetenciaNome { get { return GenericEnum<TributoCompetencia>.GetDescription(Competencia); } }

        [NotMapped]
        public string InclusaoFormatado
        {
            // The getter prints a two-digit day, a two-digit month, a four-digit year and 24-hour
            // time, using the current culture's separators for '/' and ':'.
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // Parsing reads pt-BR (day first) whatever the current culture.
            set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // A null value becomes DateTime.MinValue through Convert.ToDateTime. Text that pt-BR
            // cannot parse throws FormatException and leaves Edicao unchanged.
            set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
    }
    #endregion
}
