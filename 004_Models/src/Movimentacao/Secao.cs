/*
 * Entity for table Movimentacao.Secao: a company-scoped record with an optional code of up to 30
 * characters and a required name of up to 80. The two text date properties render Inclusao and
 * Edicao as dd/MM/yyyy HH:mm:ss and parse them back as pt-BR, so their own output reads back to
 * the same whole second.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Estoque;

namespace Models.Movimentacao
{
    [TrackChanges("Seção", "Movimentacao/Secao")]
    [Table("Movimentacao.Secao")]
    public class Secao
    {

        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }

        /// <summary>
        /// Not Required, so a null Codigo passes validation; StringLength only caps a non-null
        /// value at 30.
        /// </summary>
        [Display(Description = "Código")]
        [StringLength(maximumLength: 30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Codigo { get; set; }

        [Required]
        [StringLength(maximumLength: 80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        public Models.dbo.Empresa Empresa { get; set; }

        /// <summary>
        /// Not mapped, so never stored. The setter parses the text as pt-BR (day first) whatever the
        /// culture and throws on text it cannot parse; a null string gives DateTime.MinValue.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado
        {
            get
            {
                // HH is the 24-hour clock, so 2 PM shows as 14, and fractions of a second are
                // dropped.
                return Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
            }
            set
            {
                Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get
            {
                // Same fixed pattern as InclusaoFormatado, so this text also round-trips to whole
                // seconds.
                return Edicao.ToString("dd/MM/yyyy HH:mm:ss");
            }
            set
            {
                // Same pt-BR parse as the Inclusao setter: null gives DateTime.MinValue and
                // unparsable text throws.
                Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }
    }
}
